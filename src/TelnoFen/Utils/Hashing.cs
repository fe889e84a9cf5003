/*
 * Returns the MD5 digest of a string as a lowercase hex string.
 */
using System.Security.Cryptography;
using System.Text;

namespace TelnoFen.Utils
{
    public class Hashing
    {
        public static string CreateMD5(string input)
        {
            // Use input string to calculate MD5 hash
            using (MD5 md5 = MD5.Create())
            {
                byte[] inputBytes = Encoding.ASCII.GetBytes(input);
                byte[] hashBytes = md5.ComputeHash(inputBytes);

                // Convert the byte array to hexadecimal string
                StringBuilder sb = new StringBuilder();
                for (int i = 0; i < hashBytes.Length; i++)
                {
                    // The "x2" format writes each byte as two lowercase hex digits with a leading
                    // zero, so byte 10 becomes "0a" and 16 bytes give 32 characters.
                    sb.Append(hashBytes[i].ToString("x2"));
                }
                return sb.ToString();
            }
        }
    }
}
