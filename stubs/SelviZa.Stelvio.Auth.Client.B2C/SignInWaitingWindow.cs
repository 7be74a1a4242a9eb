// Stand-in for the B2C part of the outside sign-in library SelviZa.Stelvio.Auth.Client (not served
// by NuGet): only the members that the solution calls. The real one is a window shown while the
// browser sign-in runs; this one shows nothing and waits for the sign-in.
using System;
using System.Threading;
using System.Threading.Tasks;
using Microsoft.Identity.Client;

namespace SelviZa.Stelvio.Auth.Client.B2C
{
    public class SignInWaitingWindow
    {
        /// <summary>
        /// Runs the sign-in and gives its result.
        /// </summary>
        public delegate Task<AuthenticationResult> SignInCallbackDelegate(CancellationToken cancellationToken);

        private readonly SignInCallbackDelegate mySignInCallback;
        private readonly CancellationToken myCancellationToken;

        public SignInWaitingWindow(SignInCallbackDelegate signInCallback, CancellationToken cancellationToken)
        {
            mySignInCallback = signInCallback ?? throw new ArgumentNullException(nameof(signInCallback));
            myCancellationToken = cancellationToken;
        }

        public AuthenticationResult Result { get; private set; }

        public bool IsCancelled { get; private set; }

        /// <summary>
        /// Blocks until the sign-in ends. A cancelled sign-in sets IsCancelled; other failures are
        /// thrown to the caller.
        /// </summary>
        public bool? ShowDialog()
        {
            try
            {
                Result = Task.Run(() => mySignInCallback(myCancellationToken)).GetAwaiter().GetResult();
                return true;
            }
            catch (OperationCanceledException)
            {
                IsCancelled = true;
                return false;
            }
        }
    }
}
