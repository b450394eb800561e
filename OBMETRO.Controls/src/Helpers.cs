using System;
using System.Text;
using System.ComponentModel;
using System.Drawing;
using System.Reflection;
using System.IO;
using System.Resources;
using System.Globalization;

namespace OBMETRO.Controls
{
    public class Helpers
    {
        /// <summary>
        /// This returns the first manifest resource whose name contains the search text, ignoring
        /// case, so a short name can match an unrelated resource. It returns null when nothing
        /// matches.
        /// </summary>
        private static string FindResource(Assembly assembly, string lookingFor)
        {
            string[] resourceNames = assembly.GetManifestResourceNames();
            foreach (string resourceName in resourceNames)
            {
                if (resourceName.ToLower().Contains(lookingFor.ToLower()))
                {
                    return resourceName;
                }
            }
            return null;
        }

        [Description("Loads an Icon from a named resource.")]
        public static Icon IconFromResource(Assembly assembly, string resourceName)
        {
            string sFound = FindResource(assembly, resourceName);
            if (!string.IsNullOrEmpty(sFound))
            {
                Stream stream = assembly.GetManifestResourceStream(sFound);
                if (stream != null)
                    return new Icon(stream);
            }
            return null;
        }

        [Description("Loads an Image from a named resource.")]
        public static Bitmap ImageFromResource(Assembly assembly, string resourceName)
        {
            Bitmap bmp = null;
            string sFound = FindResource(assembly, resourceName);
            if (!string.IsNullOrEmpty(sFound))
            {
                Stream stream = assembly.GetManifestResourceStream(sFound);
                if (stream != null)
                    bmp = new Bitmap(stream);
            }
            return bmp;
        }
        [Description("Loads a Text File as a string from a named resource.")]
        public static string TextFileFromResource(Assembly assembly, string resourceName)
        {
            string sFound = FindResource(assembly, resourceName);
            if (!string.IsNullOrEmpty(sFound))
            {
                using (Stream stream = assembly.GetManifestResourceStream(sFound))
                if (stream != null)
                {
                    StringBuilder sb = new StringBuilder();
                    byte[] buffer = new byte[4096];
                    char[] chars = new char[4096];
                    Decoder decoder = new UTF8Encoding().GetDecoder();
                    int n = stream.Read(buffer, 0, 4096);

                    // An empty resource yields an empty string, and so does a name that is not
                    // found.
                    if (n > 0) // abort if zero
                    {
                        while (n > 0) // stop when 0
                        {
                            // One decoder for all chunks keeps a UTF-8 character that is split
                            // across two chunks whole.
                            sb.Append(chars, 0, decoder.GetChars(buffer, 0, n, chars, 0));
                            // A short read is taken as the end of the stream.
                            if (n < 4096) { break; } // got all the remainder
                            n = stream.Read(buffer, 0, 4096);
                        }
                    }
                    return sb.ToString();
                }
            }
            return string.Empty;
        }
        public static string GetResourceString(Assembly assembly,string name)
        {
            // The resource base name is fixed, so this only works for assemblies that contain that
            // resources file.
            ResourceManager man = new ResourceManager("DataAffiliate.Properties.Resources", assembly);
            return man.GetString(name);
        }
        /// <summary>
        /// Decodes an interval E.g. 5s = 5,000ms[number times x 1000] 120n = 120
        /// Types:-
        /// Number of milliseconds (n)
        /// seconds (s)
        /// minutes (m)
        /// hours (h)
        /// number of days (d)
        /// number of weeks (w)
        /// </summary>
        /// <param name="interval">the interval to be decoded</param>
        /// <returns>the number of milliseconds</returns>
        public static long DecodeInterval(string interval)
        {
            // The last character is the unit and the rest is the number. For example, "2h" gives 2
            // * 60 * 60 * 1000 = 7,200,000 ms. An empty string throws here, and a bad number
            // throws in Parse.
            string sType = interval.Substring(interval.Length - 1, 1);
            string sInterval = interval.Substring(0, interval.Length - 1);

            if (sType.Equals("n", StringComparison.InvariantCultureIgnoreCase))
            {
                return Int64.Parse(sInterval);
            }
            else if (sType.Equals("s", StringComparison.InvariantCultureIgnoreCase))
            {
                return Int64.Parse(sInterval) * 1000;
            }
            else if (sType.Equals("m", StringComparison.InvariantCultureIgnoreCase))
            {
                return Int64.Parse(sInterval) * 60 * 1000;
            }
            else if (sType.Equals("h", StringComparison.InvariantCultureIgnoreCase))
            {
                return Int64.Parse(sInterval) * 60 * 60 * 1000;
            }
            else if (sType.Equals("d", StringComparison.InvariantCultureIgnoreCase))
            {
                return Int64.Parse(sInterval) * 24 * 60 * 60 * 1000;
            }
            else if (sType.Equals("w", StringComparison.InvariantCultureIgnoreCase))
            {
                // Values beyond about 15 million weeks overflow long without an error, because the
                // code is not in a checked context.
                return Int64.Parse(sInterval) * 7 * 24 * 60 * 60 * 1000;
            }
            else throw new OBMETROException(string.Format("Invalid interval type [{0}]. Must be n, s, m, h, d or w.",sType));
        }
        /// <summary>
        /// This returns defaultValue for null, empty, an unknown unit or an unparsable number.
        /// </summary>
        public static long DecodeInterval(string interval,long defaultValue)
        {
            if (string.IsNullOrEmpty(interval))
                return defaultValue;
            else
                try
                {
                    return DecodeInterval(interval);
                }
                catch (Exception)
                { return defaultValue; }
        }
        /// <summary>
        /// Returns a byte[] from a string - whatever that is
        /// </summary>
        /// <param name="str">the string</param>
        /// <returns>the calulated byte[]</returns>
        [Description("Encodes an ASCII string into a byte array")]
        public static byte[] StringToByteArray(string str)
        {
            System.Text.ASCIIEncoding encoding = new System.Text.ASCIIEncoding();
            return encoding.GetBytes(str);
        }
        /// <summary>
        /// Returns a byte[] from pairs of hex characters
        /// </summary>
        /// <param name="HexPairs">the hex pairs, optionally separated by dashes</param>
        /// <returns>the corresponding byte[]</returns>
        public static byte[] HexPairsToByteArray(string HexPairs)
        {
            // remove any dashes - cosmetic
            if (HexPairs.IndexOf("-") >- 1) { HexPairs = HexPairs.Replace("-", ""); }

            // An odd-length string drops its final character. Any non-hex pair throws a
            // FormatException.
            int NumberChars = HexPairs.Length / 2;
            byte[] bytes = new byte[NumberChars];
            for (int i = 0; i < NumberChars; i++)
                bytes[i] = byte.Parse(HexPairs.Substring(i * 2, 2), System.Globalization.NumberStyles.HexNumber);
            return bytes;
        }
        /// <summary>
        /// Converts a byte[] to a Hex string without dashes
        /// </summary>
        /// <param name="a1">the byte[]</param>
        /// <returns>the converted string</returns>
        public static string ByteArrayToHexString(byte[] a1)
        {
            return ByteArrayToHexString(a1, false);
        }
        /// <summary>
        /// Converts a byte[] to a Hex string
        /// </summary>
        /// <param name="a1">The input [byte]</param>
        /// <param name="dashes">whether to include dashes</param>
        /// <returns>The converted string</returns>
        public static string ByteArrayToHexString(byte[] a1, bool dashes)
        {
            StringBuilder sb = new StringBuilder();
            if (a1 != null && a1.Length > 0)
            {
                foreach (byte b in a1)
                {
                    sb.Append(b.ToString("X2"));
                    if (dashes) { sb.Append("-"); }
                }
                // remove the trailing '-'
                if (dashes && sb[sb.Length - 1] == '-') { return sb.ToString(0, sb.Length - 1); }
            }
            return sb.ToString();
        }
    }
}
