using System;
using System.Security.Cryptography;
using System.Text;

namespace BrileDor.Inspector
{
    /// <summary>
    /// Keeps passwords encrypted for the current user (DPAPI) as base64 text. Encrypting a value
    /// that already decrypts returns it unchanged, and decrypting text that is not ours returns it
    /// as it is, so plain values stored earlier keep working.
    /// </summary>
    public static class EncryptionProvider
    {
        private static readonly byte[] Entropy = Encoding.UTF8.GetBytes("BrileDor.Inspector");

        public static string Encrypt(string text)
        {
            if (string.IsNullOrEmpty(text) || TryDecrypt(text, out _)) return text;
            return Convert.ToBase64String(ProtectedData.Protect(Encoding.UTF8.GetBytes(text), Entropy, DataProtectionScope.CurrentUser));
        }

        public static string Decrypt(string text)
        {
            return TryDecrypt(text, out string plain) ? plain : text ?? "";
        }

        /// <summary>
        /// The account password from the settings, decrypted.
        /// </summary>
        public static string GetAccountPassword()
        {
            return Decrypt(Properties.Settings.Default.Password);
        }

        private static bool TryDecrypt(string text, out string plain)
        {
            try
            {
                plain = Encoding.UTF8.GetString(ProtectedData.Unprotect(Convert.FromBase64String(text), Entropy, DataProtectionScope.CurrentUser));
                return true;
            }
            catch (Exception)
            {
                // Not base64, or not encrypted by this user and entropy.
                plain = null;
                return false;
            }
        }
    }
}
