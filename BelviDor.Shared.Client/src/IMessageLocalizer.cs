/*
 * Maps an error code and its parameters to display text. A null result makes the client fall back
 * to the default message.
 */
namespace BelviDor.Shared.Client
{
    public interface IMessageLocalizer
    {
        string GetTranslatedError(int code, string[] parameters);
    }
}
