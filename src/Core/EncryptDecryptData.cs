using System;
using System.Text;

namespace Core
{
    /// <summary>
    /// Encodes values that travel inside room codes
    /// </summary>
    public static class EncryptDecryptData
    {
        /// <summary>
        /// To encode a text as base64, which holds no '|', '^' or '$'
        /// </summary>
        public static string Encode(string text)
        {
            return Convert.ToBase64String(Encoding.UTF8.GetBytes(text));
        }
    }
}
