/*
 * Encrypts text with a key derived from a password and salt. The UTF-8 bytes go through AES in CBC
 * mode with PKCS7 padding and come back as Base64, and decryption reverses these steps. CreateSalt
 * supplies random salt bytes; the same password and salt must reach both methods to recover the
 * text.
 */
using System;
using System.Text;
using PCLCrypto;

namespace quavelix.Data.Helpers.CryptoHelper
{
    public class CryptoHelper : ICryptoHelper
    {
        public byte[] CreateSalt(int lengthInBytes)
        {
            return WinRTCrypto.CryptographicBuffer.GenerateRandom(lengthInBytes);
        }

        /// <summary>
        /// Password-based derivation giving a 32-byte key, so AES-256, with 1000 iterations by
        /// default; equal inputs always give the same key.
        /// </summary>
        byte[] CreateDerivedKey(string password, byte[] salt, int keyLengthInBytes = 32, int iterations = 1000)
        {
            return NetFxCrypto.DeriveBytes.GetBytes(
                password, salt, iterations, keyLengthInBytes);
        }

        public string EncryptAes(string data, string password, byte[] salt)
        {
            //Create key with code salt
            var key = CreateDerivedKey(password, salt);

            var provider = WinRTCrypto.SymmetricKeyAlgorithmProvider.OpenAlgorithm(
                SymmetricAlgorithm.AesCbcPkcs7);
            var symkey = provider.CreateSymmetricKey(key);
            var encrypted = WinRTCrypto.CryptographicEngine.Encrypt(
                symkey, Encoding.UTF8.GetBytes(data));
            return Convert.ToBase64String(encrypted);
        }

        /// <summary>
        /// Convert.FromBase64String throws FormatException if data is not valid Base64.
        /// </summary>
        public string DecryptAes(string data, string password, byte[] salt)
        {
            var encryptDataBytes = Convert.FromBase64String(data);

            var key = CreateDerivedKey(password, salt);
            var provider = WinRTCrypto.SymmetricKeyAlgorithmProvider.OpenAlgorithm(
                SymmetricAlgorithm.AesCbcPkcs7);
            var symkey = provider.CreateSymmetricKey(key);
            var decrypted = WinRTCrypto.CryptographicEngine.Decrypt(symkey, encryptDataBytes);
            return Encoding.UTF8.GetString(decrypted, 0, decrypted.Length);
        }
    }
}
