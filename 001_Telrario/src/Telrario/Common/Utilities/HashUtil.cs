using System;
using System.Security.Cryptography;
using System.Text;

namespace Telrario.Common.Utilities
{
    /// <summary>
    /// Utility through which we can perform hash operations.
    /// </summary>
    public static class HashUtil
    {
        /// <summary>
        /// Computes a SHA1 hash of the passed input string and returns the first 64
        /// bits of the result. This ensures that we take advantage of the entropy
        /// afforded by SHA1 while providing a fixed length for our return type.
        /// </summary>
        /// <param name="input">
        /// The string to be hashed.
        /// </param>
        /// <returns>
        /// The hash value of the string.
        /// </returns>
        public static long CalculateSHA1Hash(string input)
        {
            // A null input throws here.
            byte[] inputBytes = Encoding.UTF8.GetBytes(input);
            using (SHA1 sha1 = SHA1.Create())
            {
                byte[] hashBytes = sha1.ComputeHash(inputBytes);
                // Only the first 8 of the 20 hash bytes are used, read in machine byte order, so
                // the value matches only across platforms with the same endianness.
                return BitConverter.ToInt64(hashBytes, 0);
            }
        }
    }
}
