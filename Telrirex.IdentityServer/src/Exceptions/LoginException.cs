/*
 * An exception that carries a LoginExceptionType alongside its message, so callers can branch on
 * the kind of login failure.
 */
using System;

namespace Telrirex.IdentityServer.Exceptions
{
    public class LoginException : Exception
    {
        public LoginExceptionType Type { get; private set; }

        public LoginException(string message, LoginExceptionType type) : base(message)
        {
            Type = type;
        }
    }
}
