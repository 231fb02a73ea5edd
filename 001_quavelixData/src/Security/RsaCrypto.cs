using System.IO;
using System.Security.Cryptography;
using quavelix.Data.Helpers;

namespace quavelix.Data.Security
{
    /// <summary>
    /// RSA with OAEP-SHA1 padding under the key pair of the App.config key RsaKey (a private key
    /// PEM; the public half is taken from it). Card data sent to the server is encrypted with it,
    /// and stored cards come back encrypted with it.
    /// </summary>
    public class RsaCrypto
    {
        /// <summary>
        /// OAEP-SHA1 overhead: two SHA1 hashes plus two bytes.
        /// </summary>
        private const int PaddingOverhead = 2 * 20 + 2;

        /// <summary>
        /// Data longer than one RSA block is split into blocks, each encrypted on its own and
        /// appended, so the result is a whole number of key-sized blocks.
        /// </summary>
        public byte[] Encrypt(byte[] data)
        {
            using (var rsa = CreateRsa())
            using (var output = new MemoryStream())
            {
                var blockSize = rsa.KeySize / 8 - PaddingOverhead;
                var offset = 0;
                do
                {
                    var length = System.Math.Min(blockSize, data.Length - offset);
                    var block = new byte[length];
                    System.Array.Copy(data, offset, block, 0, length);
                    var encrypted = rsa.Encrypt(block, RSAEncryptionPadding.OaepSHA1);
                    output.Write(encrypted, 0, encrypted.Length);
                    offset += length;
                } while (offset < data.Length);

                return output.ToArray();
            }
        }

        /// <summary>
        /// Reverses Encrypt. Throws CryptographicException when the data was not encrypted with
        /// this key.
        /// </summary>
        public byte[] Decrypt(byte[] data)
        {
            using (var rsa = CreateRsa())
            using (var output = new MemoryStream())
            {
                var blockSize = rsa.KeySize / 8;
                if (data.Length == 0 || data.Length % blockSize != 0)
                    throw new CryptographicException("The data is not a whole number of RSA blocks.");

                for (var offset = 0; offset < data.Length; offset += blockSize)
                {
                    var block = new byte[blockSize];
                    System.Array.Copy(data, offset, block, 0, blockSize);
                    var decrypted = rsa.Decrypt(block, RSAEncryptionPadding.OaepSHA1);
                    output.Write(decrypted, 0, decrypted.Length);
                }

                return output.ToArray();
            }
        }

        private static RSA CreateRsa()
        {
            var rsa = RSA.Create();
            rsa.ImportFromPem(SettingsHelper.RsaKey);
            return rsa;
        }
    }
}
