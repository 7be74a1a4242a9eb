/*
 * Names integer error codes; the default value zero means no error.
 */
namespace Telrirex.Data.Shared.Nav
{
    public enum AdalErrorCodes
    {
        None = 0,
        UndefinedError = 1,
        InvalidRequest = 2,
        AuthenticationCanceled = 3,
        InvalidGrant = 4
    }
}
