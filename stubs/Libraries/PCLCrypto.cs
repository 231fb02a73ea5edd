// Stand-in for the PCLCrypto library (not served by any registry here): only the members that
// quavelix.Data calls, doing the real work through System.Security.Cryptography. AES-CBC-PKCS7
// with no IV given uses a zero IV, as PCLCrypto does, so the ciphertext matches its output.
using System.Security.Cryptography;

namespace PCLCrypto
{
    /// <summary>
    /// Only AesCbcPkcs7 is offered here; the library's enum names many more algorithms.
    /// </summary>
    public enum SymmetricAlgorithm
    {
        AesCbcPkcs7
    }

    public interface ICryptographicKey
    {
        byte[] KeyMaterial { get; }
    }

    public static class WinRTCrypto
    {
        public static CryptographicBufferImpl CryptographicBuffer { get; } = new CryptographicBufferImpl();

        public static SymmetricKeyAlgorithmProviderFactory SymmetricKeyAlgorithmProvider { get; } =
            new SymmetricKeyAlgorithmProviderFactory();

        public static CryptographicEngineImpl CryptographicEngine { get; } = new CryptographicEngineImpl();
    }

    public static class NetFxCrypto
    {
        public static DeriveBytesImpl DeriveBytes { get; } = new DeriveBytesImpl();
    }

    public class CryptographicBufferImpl
    {
        public byte[] GenerateRandom(int length) => RandomNumberGenerator.GetBytes(length);
    }

    public class DeriveBytesImpl
    {
        /// <summary>PBKDF2 with HMAC-SHA1 (Rfc2898).</summary>
        public byte[] GetBytes(string password, byte[] salt, int iterations, int countBytes) =>
            Rfc2898DeriveBytes.Pbkdf2(password, salt, iterations, HashAlgorithmName.SHA1, countBytes);
    }

    public class SymmetricKeyAlgorithmProviderFactory
    {
        public SymmetricKeyAlgorithmProvider OpenAlgorithm(SymmetricAlgorithm algorithm) =>
            new SymmetricKeyAlgorithmProvider();
    }

    public class SymmetricKeyAlgorithmProvider
    {
        public ICryptographicKey CreateSymmetricKey(byte[] keyMaterial) => new SymmetricKey(keyMaterial);

        private class SymmetricKey : ICryptographicKey
        {
            public SymmetricKey(byte[] keyMaterial) => KeyMaterial = keyMaterial;

            public byte[] KeyMaterial { get; }
        }
    }

    public class CryptographicEngineImpl
    {
        public byte[] Encrypt(ICryptographicKey key, byte[] data, byte[] iv = null)
        {
            using var aes = Create(key);
            return aes.EncryptCbc(data, iv ?? new byte[16], PaddingMode.PKCS7);
        }

        public byte[] Decrypt(ICryptographicKey key, byte[] data, byte[] iv = null)
        {
            using var aes = Create(key);
            return aes.DecryptCbc(data, iv ?? new byte[16], PaddingMode.PKCS7);
        }

        private static Aes Create(ICryptographicKey key)
        {
            var aes = Aes.Create();
            aes.Key = key.KeyMaterial;
            return aes;
        }
    }
}
