/*
 * Declares string encryption and Base64-input decryption, plus a settable entropy string.
 */
namespace SelviZa.Stelvio.Core.Security
{
    public interface IEncryption
    {
        string Decrypt(string cipherBase64);
        string Encrypt(string plainText);
        void SetEntropy(string entropy);
    }
}
