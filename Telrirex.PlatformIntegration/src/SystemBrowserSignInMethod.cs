/*
 * Signs a user in through a waiting window that runs on an STA thread, and signs them out by
 * opening a logout URL built from the B2C configuration.
 */
namespace Telrirex.PlatformIntegration
{
   using System.Diagnostics.CodeAnalysis;
   using System.Threading;
   using System.Threading.Tasks;
   using SelviZa.Stelvio.Auth.Client.B2C;
   using SelviZa.Stelvio.Auth.Common;
   using Microsoft.Identity.Client;

   [SuppressMessage("Microsoft.Maintainability", "CA1515:ConsiderMakingPublicTypesInternal", Justification = "Todo")]
   internal class SystemBrowserSignInMethod
   {
      public async Task<AuthenticationResult> AcquireTokenInteractiveAsync(SignInWaitingWindow.SignInCallbackDelegate signInCallback, CancellationToken cancellationToken)
      {
         // The window needs an STA thread; ThreadUtils reuses the current thread if it is already
         // STA and otherwise starts one.
         return await ThreadUtils.RunInStaThread(() =>
         {
            var window = new SignInWaitingWindow(signInCallback, cancellationToken);
            window.ShowDialog();
            // ShowDialog blocks until the window closes, so IsCancelled and Result are read only
            // after the user finishes or cancels.
            if (window.IsCancelled)
               throw new System.OperationCanceledException("User cancelled the sign in.");

            return Task.FromResult(window.Result);
         });
      }

      public async Task LogoutFromBrowserAsync(B2CConfig config, string redirectUrl)
      {
         config = config ?? throw new System.ArgumentNullException(nameof(config));

         // A null redirect falls back to the client's default, and an empty one after that to a
         // fixed site.
         if (redirectUrl == null)
         {
            redirectUrl = B2CAuthClient.LogoutRedirectUrl;
         }

         if (string.IsNullOrEmpty(redirectUrl))
         {
            redirectUrl = "https://www.vendor.example";
         }

         // The returned task completes five seconds after the browser is started.
         System.Diagnostics.Process.Start(config.GetLogOutUrl(redirectUrl));

         // delay to make sure that browser had time to perform logout before closing it.
         await System.Threading.Tasks.Task.Delay(5000);
      }
   }
}
