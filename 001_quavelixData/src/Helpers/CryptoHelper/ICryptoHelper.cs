namespace quavelix.Data.Helpers.CryptoHelper
{
    /// <summary>
    /// Password-based AES encryption of text; see CryptoHelper.
    /// </summary>
    public interface ICryptoHelper
    {
        byte[] CreateSalt(int lengthInBytes);

        /// <summary>
        /// Returns the ciphertext as Base64.
        /// </summary>
        string EncryptAes(string data, string password, byte[] salt);

        /// <summary>
        /// Takes the Base64 text EncryptAes made with the same password and salt.
        /// </summary>
        string DecryptAes(string data, string password, byte[] salt);
    }
}
