/*
 * Keeps one process-wide activation token, read from a file in the application data folder and
 * renewed through the product given to Initialize, which must be called first. A missing or
 * invalid token, or a supplied code, triggers activation at once. Old-format or token-expired
 * tokens are renewed, and the caller waits only when the license itself has lapsed.
 */
using System;
using System.IO;
using System.Threading.Tasks;
using System.Transactions;
using Telrirex.Services.Shared.Models.Activation;
using GartaDex;

namespace Telrirex.Licensing.Shared
{
    internal class ActivationTokenManager
    {
        public IProduct Product { get; private set; }

        public static ActivationTokenManager Instance { get; } = new ActivationTokenManager();

        private ActivationToken Token { get; set; }

        private ActivationTokenManager()
        {
        }

        public void Initialize(IProduct product)
        {
            Product = product ?? throw new ArgumentNullException(nameof(product));
        }

        public ActivationToken GetActivationToken(Guid? activationCode = null)
        {
            if (Product == null)
            {
                throw new InvalidOperationException("No product has been configured.");
            }

            // A supplied code skips reading the file, so that code takes priority over the stored
            // token.
            if (activationCode == null)
            {
                LoadTokenFromDisk();
            }

            if (Token == null || !Product.TokenIsValid(Token) || activationCode != null)
            {
                if (activationCode == null)
                {
                    // Without a supplied code, reactivation reuses the loaded token's code, or
                    // null if none was loaded.
                    activationCode = Token?.Code;
                }

                // Clearing Token first makes a failed Activate return null instead of the rejected
                // token.
                Token = null;
                Token = Activate(activationCode);
                return Token;
            }

            var isOldTokenVersion = IsOldTokenVersion();
            var isJwtTokenExpired = DateTime.UtcNow > Token.TokenExpirationDate;

            if (isOldTokenVersion || isJwtTokenExpired)
            {
                TelrirexLogger.Instance.Log(() => (isOldTokenVersion ? "Old token version" : "Token expired") + ", requesting new token...");

                if (IsLicenseExpired())
                {
                    Token = Activate(Token.Code);
                }
                else
                {
                    // The background result is not assigned to Token, so this call returns the
                    // current token; the new token is recorded only through Activate's save.
                    ActivateAsync(Token.Code);
                }
            }

            return Token;
        }

        /// <summary>
        /// Parse and argument errors become the corrupt-token exception, and I/O errors become the
        /// in-use exception.
        /// </summary>
        private void LoadTokenFromDisk()
        {
            var path = GetTokenPath();
            try
            {
                Token = ActivationToken.Load(path);
            }
            catch (ArgumentException e)
            {
                throw new CorruptTelrirexActivationTokenException(e);
            }
            catch (ActivationTokenParseException e)
            {
                throw new CorruptTelrirexActivationTokenException(e);
            }
            catch (IOException e)
            {
                throw new TelrirexActivationTokenInUseException(e);
            }
        }

        /// <summary>
        /// On failure the error is logged, and any existing token has its token expiry set 24 hours
        /// ahead and is saved, so calls within that period skip the expiry refresh; that token, or
        /// null, is returned.
        /// </summary>
        private ActivationToken Activate(Guid? activationCode = null)
        {
            try
            {
                var newToken = Product.Activate(activationCode ?? new Guid());
                newToken.Save();
                return newToken;
            }
            catch (Exception e)
            {
                TelrirexLogger.Instance.Log(e);
                if (Token != null)
                {
                    Token.TokenExpirationDate = DateTime.UtcNow.AddHours(24);
                    Token.Save();
                }

                return Token;
            }
        }

        private async void ActivateAsync(Guid? activationCode)
        {
            await Task.Run(() => Activate(activationCode));
        }

        private bool IsOldTokenVersion()
        {
            // For example, 0.9 and 1.0 count as old, while 1.1 and 2.0 do not.
            return Token.MajorVersion < 1 || (Token.MajorVersion == 1 && Token.MinorVersion < 1);
        }

        private static string GetTokenPath()
        {
            var appDir = EnvironmentUtility.ApplicationDataPath;
            var oldAppDir = EnvironmentUtility.LocalApplicationDataPath;

            var filePath = Path.Combine(appDir, "Activation.token");
            var oldFilePath = Path.Combine(oldAppDir, "Activation.token");

            // A token found only in the old local folder is moved to the new one; if the move
            // fails, the old path is used for this call.
            if (File.Exists(oldFilePath) && !File.Exists(filePath))
            {
                try
                {
                    File.Move(oldFilePath, filePath);
                }
                catch
                {
                    return oldFilePath;
                }
            }

            return filePath;
        }

        private bool IsLicenseExpired()
        {
            // JetCsp tokens read expiry from the all-terminal feature set and other types from the
            // token; a missing entry or date counts as not expired.
            if (Token.LicenseType == LicenseType.JetCsp)
            {
                return Token.JetCspLicensedFeatures.TryGetValue((int)CspTerminalType.All, out var evalFeatures) &&
                    evalFeatures.ExpirationDate.HasValue &&
                    DateTime.UtcNow > evalFeatures.ExpirationDate.Value;
            }
            
            return Token.ExpirationDate.HasValue && DateTime.UtcNow > Token.ExpirationDate.Value;
        }
    }
}
