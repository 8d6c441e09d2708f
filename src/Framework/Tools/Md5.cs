/*
 * Hashes a string with MD5 and returns the 16-byte digest as 32 upper-case hex characters.
 */
using System.Security.Cryptography;
using System.Text;

namespace LORREVEX.Framework.Tools
{
    public class Md5
    {
        public static string CalculateMd5Hash(string input)
        {
            // calculate MD5 hash from input
            MD5 md5 = System.Security.Cryptography.MD5.Create();
            // ASCII encoding turns each non-ASCII character into '?', so strings that differ only
            // in such characters give the same hash.
            byte[] inputBytes = System.Text.Encoding.ASCII.GetBytes(input);
            byte[] hash = md5.ComputeHash(inputBytes);
            return GetHexString(hash);
        }

        private static string GetHexString(byte[] bytes)
        {
            StringBuilder sb = new StringBuilder();
            for (int i = 0; i < bytes.Length; i++)
            {
                sb.Append(bytes[i].ToString("X2"));
            }
            return sb.ToString();
        }
    }
}
