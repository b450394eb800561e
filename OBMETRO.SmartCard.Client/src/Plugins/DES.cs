using System;
using System.Security.Cryptography;
using System.IO;

namespace OBMETRO.SmartCard.Client.Plugins
{
	/// <summary>
	/// This class presents Single and Triple DES Functions.
	/// </summary>
	public static class DES
	{

		/// <summary>
		/// Encrypts the source buffer with the given key.
		/// </summary>
		/// <param name="Source">The source buffer.</param>
		/// <param name="Key">The key to encrypt with. this has to match the key used to encrypt the original data with.</param>
		/// <returns>The source encrypted.</returns>
		public static byte[] TDESEncrypt( byte[] Source, byte[] Key )
		{
			// 3DES in CBC mode with an all-zero IV and no padding. Source must be a whole number
			// of 8-byte blocks. For example, 16 bytes in gives 16 bytes out, while 10 bytes fails
			// when the stream is closed. Key must be a valid 16- or 24-byte 3DES key.
			TripleDESCryptoServiceProvider des = new TripleDESCryptoServiceProvider();

			// With a zero IV the first CBC block is the same as ECB, so equal input and key always
			// give equal output.
			byte[] EncryptionSeed = { 0, 0, 0, 0, 0, 0, 0, 0 };
			des.IV = EncryptionSeed;
			des.Mode = CipherMode.CBC;
			des.Padding = PaddingMode.None;
			des.Key = Key;

			MemoryStream ms = new MemoryStream();
			CryptoStream cs = new CryptoStream( ms, des.CreateEncryptor(), CryptoStreamMode.Write );
			cs.Write( Source, 0, Source.Length );

			// This is read before Close. With no padding, Write has already emitted every full
			// block and the final flush adds no bytes.
			byte[] destination = ms.ToArray();

			cs.Close();
			ms.Close();

			return destination;

		}

		/// <summary>
		/// Encrypts the source buffer with the given key.
		/// </summary>
		/// <param name="Source">The source buffer.</param>
		/// <param name="Key">The key to encrypt with. this has to match the key used to encrypt the original data with.</param>
		/// <returns>The source encrypted.</returns>
		public static byte[] TDESEncrypt( byte[] Source, byte[] Key, byte[] IV )
		{
			// Same as the overload above, but with a caller-supplied IV, which must be 8 bytes.
			// The same IV has to be used to decrypt.
			TripleDESCryptoServiceProvider des = new TripleDESCryptoServiceProvider();

			des.IV = IV;
			des.Mode = CipherMode.CBC;
			des.Padding = PaddingMode.None;
			des.Key = Key;

			MemoryStream ms = new MemoryStream();
			CryptoStream cs = new CryptoStream( ms, des.CreateEncryptor(), CryptoStreamMode.Write );
			cs.Write( Source, 0, Source.Length );

			byte[] destination = ms.ToArray();

			cs.Close();
			ms.Close();

			return destination;

		}

		/// <summary>
		/// Decrypts the source buffer with the given key.
		/// </summary>
		/// <param name="Source">The source.</param>
		/// <param name="Key">The key.</param>
		/// <returns>The source decrypted.</returns>
		public static byte[] TDESDecrypt( byte[] Source, byte[] Key )
		{
			// Reverses the two-argument TDESEncrypt and must use the same key and the zero IV.
			// Source must be a whole number of 8-byte blocks, and no padding is stripped from the
			// result.
			TripleDESCryptoServiceProvider des = new TripleDESCryptoServiceProvider();

			des.Mode = CipherMode.CBC;
			byte[] EncryptionSeed = { 0, 0, 0, 0, 0, 0, 0, 0 };
			des.IV = EncryptionSeed;
			des.Padding = PaddingMode.None;
			des.Key = Key;

			MemoryStream ms2 = new MemoryStream();
			CryptoStream cs2 = new CryptoStream( ms2, des.CreateDecryptor(), CryptoStreamMode.Write );
			cs2.Write( Source, 0, Source.Length );

			byte[] destination = ms2.ToArray();

			cs2.Close();
			ms2.Close();
			


			return destination;

		}

		/// <summary>
		/// Encrypts the source buffer with the given key.
		/// </summary>
		/// <param name="Source">The source buffer.</param>
		/// <param name="Key">The key to encrypt with. this has to match the key used to encrypt the original data with.</param>
		/// <returns>The source encrypted.</returns>
		public static byte[] DESEncrypt( byte[] Source, byte[] Key )
		{
			// DES requires an 8 byte key, so we trim it to 8 bytes
			byte[] TempKey = new byte[8];
			// Only the first 8 bytes are used. A 16-byte key keeps bytes 0 to 7, and a key shorter
			// than 8 bytes throws ArgumentException here.
			Array.Copy( Key, 0, TempKey, 0, 8 );

			DESCryptoServiceProvider des = new DESCryptoServiceProvider();

			des.Mode = CipherMode.CBC;
			byte[] EncryptionSeed = { 0, 0, 0, 0, 0, 0, 0, 0 };
			des.IV = EncryptionSeed;
			des.Padding = PaddingMode.None;
			des.Key = TempKey;

			MemoryStream ms = new MemoryStream();
			CryptoStream cs = new CryptoStream( ms, des.CreateEncryptor(), CryptoStreamMode.Write );
			cs.Write( Source, 0, Source.Length );

			byte[] destination = ms.ToArray();

			cs.Close();
			ms.Close();

			return destination;

		}

		/// <summary>
		/// Decrypts the source buffer with the given key.
		/// </summary>
		/// <param name="Source">The source.</param>
		/// <param name="Key">The key.</param>
		/// <returns>The source decrypted.</returns>
		public static byte[] DESDecrypt( byte[] Source, byte[] Key )
		{
			// Unlike DESEncrypt, the key is not trimmed, so it must be exactly 8 bytes. Source
			// must be whole 8-byte blocks.
			DESCryptoServiceProvider des = new DESCryptoServiceProvider();

			des.Mode = CipherMode.CBC;
			byte[] EncryptionSeed = { 0, 0, 0, 0, 0, 0, 0, 0 };
			des.IV = EncryptionSeed;
			des.Padding = PaddingMode.None;
			des.Key = Key;

			MemoryStream ms2 = new MemoryStream();
			CryptoStream cs2 = new CryptoStream( ms2, des.CreateDecryptor(), CryptoStreamMode.Write );
			cs2.Write( Source, 0, Source.Length );

			byte[] destination = ms2.ToArray();

			cs2.Close();
			ms2.Close();



			return destination;

		}

	} // class

} // namespace
