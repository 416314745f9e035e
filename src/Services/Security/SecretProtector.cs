using System;
using System.Security.Cryptography;
using System.Text;

namespace POS.Desktop.Services.Security
{
    /// <summary>
    /// Keeps secrets encrypted at rest with Windows DPAPI for the current user. The stored text
    /// carries a marker so an encrypted value can be told from plain text.
    /// </summary>
    public static class SecretProtector
    {
        private const string Marker = "DPAPI:";

        public static string Protect(string plainText)
        {
            byte[] encrypted = ProtectedData.Protect(Encoding.UTF8.GetBytes(plainText), null, DataProtectionScope.CurrentUser);
            return Marker + Convert.ToBase64String(encrypted);
        }

        public static string Unprotect(string protectedText)
        {
            byte[] encrypted = Convert.FromBase64String(protectedText.Substring(Marker.Length));
            return Encoding.UTF8.GetString(ProtectedData.Unprotect(encrypted, null, DataProtectionScope.CurrentUser));
        }

        public static bool LooksEncrypted(string? value) =>
            !string.IsNullOrEmpty(value) && value.StartsWith(Marker, StringComparison.Ordinal);
    }
}
