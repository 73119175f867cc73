namespace TORBETOR.CNext.Agent.IoTClient
{
    public interface IAesEncryptor
    {
        /// <summary>
        /// Decrypts a base64 AES-CBC cipher text with its base64 IV into UTF-8 text.
        /// </summary>
        string Decrypt(string cipherText, string iv);
    }
}
