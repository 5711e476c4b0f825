using System;
using System.Text;

namespace BrileDor.Language
{
    public static class EncodingExtensions
    {
        /// <summary>
        /// True when the bytes are valid UTF-8 (plain ASCII included).
        /// </summary>
        public static bool IsUTF8Encoded(this byte[] bytes)
        {
            try
            {
                new UTF8Encoding(false, true).GetString(bytes);
                return true;
            }
            catch (ArgumentException)
            {
                return false;
            }
        }
    }
}
