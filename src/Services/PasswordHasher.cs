/*
 * Creates and checks password hashes. Verify reads the iteration count, the salt and the hash
 * length back from the stored text, so it recomputes exactly what Hash produced for that string.
 */
using System;
using System.Security.Cryptography;

namespace POS.Desktop.Services
{
    /// <summary>
    /// Salted PBKDF2 (SHA-256), stored as "iterations.salt.hash" in Base64.
    /// </summary>
    public static class PasswordHasher
    {
        private const int SaltSize = 16;
        private const int HashSize = 32;
        private const int Iterations = 100_000;

        public static string Hash(string password)
        {
            byte[] salt = RandomNumberGenerator.GetBytes(SaltSize);
            byte[] hash = Rfc2898DeriveBytes.Pbkdf2(password, salt, Iterations, HashAlgorithmName.SHA256, HashSize);
            // The result has the shape "100000.<24 Base64 chars>.<44 Base64 chars>" for the
            // 16-byte salt and the 32-byte hash.
            return $"{Iterations}.{Convert.ToBase64String(salt)}.{Convert.ToBase64String(hash)}";
        }

        public static bool Verify(string password, string storedHash)
        {
            var parts = storedHash.Split('.');
            // Text that is not three dot-separated parts with a numeric first part is rejected
            // without throwing.
            if (parts.Length != 3 || !int.TryParse(parts[0], out int iterations)) return false;
            try
            {
                byte[] salt = Convert.FromBase64String(parts[1]);
                byte[] expected = Convert.FromBase64String(parts[2]);
                byte[] actual = Rfc2898DeriveBytes.Pbkdf2(password, salt, iterations, HashAlgorithmName.SHA256, expected.Length);
                // A constant-time comparison, so the time taken does not show how many leading
                // bytes matched.
                return CryptographicOperations.FixedTimeEquals(actual, expected);
            }
            catch (FormatException)
            {
                // Bad Base64 in the salt or hash returns false instead of throwing.
                return false;
            }
        }
    }
}
