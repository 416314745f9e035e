// Stand-in for the System.Security.Cryptography.ProtectedData package (Windows DPAPI), used by the
// test build on machines without DPAPI. It really encrypts: AES-GCM under a random key kept in a
// key file of its own in the user's app-data folder.
namespace System.Security.Cryptography
{
    public enum DataProtectionScope
    {
        CurrentUser,
        LocalMachine,
    }

    public static class ProtectedData
    {
        private static byte[] Key()
        {
            string path = IO.Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), "protected-data-stub.key");
            if (!IO.File.Exists(path)) IO.File.WriteAllBytes(path, RandomNumberGenerator.GetBytes(32));
            return IO.File.ReadAllBytes(path);
        }

        public static byte[] Protect(byte[] userData, byte[]? optionalEntropy, DataProtectionScope scope)
        {
            byte[] nonce = RandomNumberGenerator.GetBytes(AesGcm.NonceByteSizes.MaxSize);
            byte[] cipher = new byte[userData.Length];
            byte[] tag = new byte[AesGcm.TagByteSizes.MaxSize];
            using var aes = new AesGcm(Key(), tag.Length);
            aes.Encrypt(nonce, userData, cipher, tag, optionalEntropy);
            return [.. nonce, .. tag, .. cipher];
        }

        public static byte[] Unprotect(byte[] encryptedData, byte[]? optionalEntropy, DataProtectionScope scope)
        {
            int nonceSize = AesGcm.NonceByteSizes.MaxSize, tagSize = AesGcm.TagByteSizes.MaxSize;
            byte[] plain = new byte[encryptedData.Length - nonceSize - tagSize];
            using var aes = new AesGcm(Key(), tagSize);
            aes.Decrypt(encryptedData.AsSpan(0, nonceSize), encryptedData.AsSpan(nonceSize + tagSize),
                encryptedData.AsSpan(nonceSize, tagSize), plain, optionalEntropy);
            return plain;
        }
    }
}
