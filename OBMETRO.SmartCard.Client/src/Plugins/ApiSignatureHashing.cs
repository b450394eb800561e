using System;
using System.Linq;
using System.Security.Cryptography;
using System.Text;

namespace OBMETRO.SmartCard.Client.Plugins
{
    /// <summary>
    /// API signature hashing provides HMAC signature hashing based on <see cref="HMACSHA256"/>.
    /// </summary>
    public static class ApiSignatureHashing
    {
        /// <summary>
        /// Method to hash the given body with key and token.
        /// </summary>
        /// <param name="token">The token.</param>
        /// <param name="key">The key.</param>
        /// <param name="data">The data.</param>
        /// <returns>string</returns>
        public static string CreateHash(string token, byte[] key, byte[] data)
        {
            byte[] dataHash;
            // Create Hash of Body
            using (HashAlgorithm hashing = SHA512.Create())
            {
                byte[] tokenBytes;
                byte[] dataHashBytes;
                dataHash = hashing.ComputeHash(data);
                // The token, with every "Bearer" removed, must be at least 95 characters long or
                // Substring throws. Only the characters from index 95 on are signed.
                tokenBytes = Encoding.UTF8.GetBytes(token.Replace("Bearer", "").Substring(95) ?? "");
                dataHashBytes = tokenBytes.Concat(dataHash).ToArray();
                // The HMAC input is the body, then the token tail, then the 64-byte SHA-512 of the
                // body, in that order. The other side must join them the same way. A 10-byte body
                // and a 20-character ASCII tail give 94 bytes.
                return ComputeSignature(data.Concat(dataHashBytes).ToArray(), key);
            }
        }

        /// <summary>
        /// Determines whether the signature is valid async.
        /// </summary>
        /// <param name="token">The token.</param>
        /// <param name="key">The key.</param>
        /// <param name="data">The data.</param>
        /// <param name="signature">The signature.</param>
        /// <returns>bool</returns>
        public static bool IsSignatureValidAsync(string token, byte[] key, byte[] data, string signature)
        {
            if (null == data || 0 == data.Length)
            {
                return true;
            }
            // The signature must match the Base64 text exactly, including case and padding.
            return FixedTimeEquals(CreateHash(token, key, data), signature);
        }

        /// <summary>
        /// Compares two strings in time that does not depend on where they differ.
        /// </summary>
        /// <param name="expected">The expected value.</param>
        /// <param name="actual">The actual value.</param>
        /// <returns>bool</returns>
        private static bool FixedTimeEquals(string expected, string actual)
        {
            // The values are equal here only when both are null.
            if (null == expected || null == actual)
            {
                return expected == actual;
            }
            byte[] x = Encoding.UTF8.GetBytes(expected);
            byte[] y = Encoding.UTF8.GetBytes(actual);
            // Starting from the length difference means a prefix never matches. For "abc" against
            // "abcd", 3 ^ 4 = 7, so the result stays false even though every compared byte agrees.
            int diff = x.Length ^ y.Length;
            for (int i = 0; i < x.Length && i < y.Length; i++)
            {
                diff |= x[i] ^ y[i];
            }
            return 0 == diff;
        }

        /// <summary>
        /// Computes the signature.
        /// </summary>
        /// <param name="bytes">The bytes.</param>
        /// <param name="key">The key.</param>
        /// <returns>string</returns>
        private static string ComputeSignature(byte[] bytes, byte[] key)
        {
            using (HMACSHA256 hmacsha256 = new HMACSHA256(key))
            {
                // A 32-byte HMAC-SHA256 value always encodes to 44 Base64 characters.
                return Convert.ToBase64String(hmacsha256.ComputeHash(bytes));
            }
        }
    }
}
