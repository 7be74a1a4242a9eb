/*
 * Declares random integers and random strings of a given length and character set.
 */
namespace SelviZa.Stelvio.Core.Utils
{
    public interface IRandomValueProvider
    {
        int GetInt32();
        string GetRandomString(int length, string allowedChars);
        string GetTextNumericRandomString(int length);
    }
}
