using System;
using System.Text;

namespace CSharpUtils
{
    public class CryptUtils
    {
        /// <summary>
        /// Base64 of the UTF-8 text; a null or empty text gives an empty string.
        /// </summary>
        public static string GetBase64(string text)
        {
            return string.IsNullOrEmpty(text) ? "" : Convert.ToBase64String(Encoding.UTF8.GetBytes(text));
        }

        public static string FromBase64(string base64)
        {
            return string.IsNullOrEmpty(base64) ? "" : Encoding.UTF8.GetString(Convert.FromBase64String(base64));
        }
    }
}
