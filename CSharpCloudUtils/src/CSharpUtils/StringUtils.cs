using System;
using System.Linq;

namespace CSharpUtils
{
    public class StringUtils
    {
        private const string RANDOM_STRING_CHARACTERS = "ABCDEFGHIJKLMNOPQRSTUVWXYZabcdefghijklmnopqrstuvwxyz0123456789";
        private static readonly Random s_random = new Random();

        /// <summary>
        /// Random letters and digits of the given length.
        /// </summary>
        public static string GenerateRandomString(uint length)
        {
            lock (s_random)
            {
                return new string(Enumerable.Range(0, (int)length)
                    .Select(i => RANDOM_STRING_CHARACTERS[s_random.Next(RANDOM_STRING_CHARACTERS.Length)]).ToArray());
            }
        }

        /// <summary>
        /// Keeps only letters and digits, so "AB-12 .x" gives "AB12x".
        /// </summary>
        public static string RemoveAllSigns(string text)
        {
            return new string(text.Where(char.IsLetterOrDigit).ToArray());
        }
    }
}
