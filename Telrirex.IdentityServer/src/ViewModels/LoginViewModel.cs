/*
 * Supplies the login page with a return URL, an Office 365 sign-in link built from it and flags
 * that choose which notices and buttons appear. It also supplies the configured authentication
 * type, the server's Windows domain, the assembly version and a sorted list of selectable
 * cultures. The cultures come from a fixed list, filtered to those the runtime recognises.
 * Everything is set during construction; only ReturnUrl and the contents of Cultures can change
 * later.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Reflection;
using Telrirex.IdentityServer.Extensions;
using GartaDex;
using Microsoft.Extensions.Configuration;
using HttpUtility = System.Web.HttpUtility;

namespace Telrirex.IdentityServer.ViewModels
{
    public class LoginViewModel
    {
        private List<CultureInfoViewModel> myCultures;

        /// <summary>
        /// Throws for a null configuration or a null or empty returnUrl, before any property is
        /// set.
        /// </summary>
        public LoginViewModel(IConfiguration configuration, string returnUrl, string errorMessage = null, bool isDesktopErrorPage = false, bool showOffice365TryAgain = false, bool isLinkAccount = false)
        {
            if (configuration == null)
            {
                throw new ArgumentNullException("configuration");
            }

            if (string.IsNullOrEmpty(returnUrl))
            {
                throw new ArgumentNullException("returnUrl");
            }

            // returnUrl is also URL-encoded into Office365Href so its own query string stays one
            // parameter. For example, "/a?b=1" becomes "%2fa%3fb%3d1".
            ReturnUrl = returnUrl;

            // This is used when the browser based Office365 sign in redirects us to an error
            // page. It would be more correct to use configuration via ConfigSectionController, but that's
            // configured for Angular apps and not MVC.
            Office365Href = "/identity/External/Challenge?provider=aad&returnUrl=" + HttpUtility.UrlEncode(returnUrl);

            // This configuration is used as a filter when determining whether to display the Office365 browser redirect
            // when using Windows sign in. It won't prevent a user from directly going to the URL
            // which will result in an unchecked button press.
            ShowOffice365Login = configuration.IsOffice365Configured();

            IsDesktopErrorPage = isDesktopErrorPage;

            IsLinkWindowsAccount = isLinkAccount;

            ShowOffice365TryAgain = showOffice365TryAgain;

            ErrorMessage = errorMessage;

            AuthenticationType = configuration.GetAuthenticationType();

            AddCultures();
        }

        public string ReturnUrl { get; set; }

        public string Office365Href { get; }

        public bool ShowOffice365Login { get; }

        public bool IsDesktopErrorPage { get; }

        public bool IsLinkWindowsAccount { get; }

        public bool ShowOffice365TryAgain { get; }

        public string ErrorMessage { get; }

        public ServiceAuthenticationType AuthenticationType { get; }

        /// <summary>
        /// Created on first use, so the getter never returns null.
        /// </summary>
        public List<CultureInfoViewModel> Cultures { get { return myCultures ?? (myCultures = new List<CultureInfoViewModel>()); } }

        /// <summary>
        /// This is USERDOMAIN of the server process, not of the person signing in, and it is null
        /// when unset.
        /// </summary>
        public string WindowsDomain { get; } = Environment.GetEnvironmentVariable("USERDOMAIN");

        public string AssemblyVersion { get; } = Assembly.GetExecutingAssembly().GetName().Version.ToString();

        private void AddCultures()
        {
            // These names are already filtered, so GetCultureInfo below won't fail on them. The
            // result is sorted by culture name, so "de-AT" comes before "de-CH".
            List<string> supportedCultureNames = GetSupportedCultures();

            Cultures.AddRange(supportedCultureNames
                .Select(c =>
                {
                    CultureInfo cultureInfo = CultureInfo.GetCultureInfo(c);
                    return new CultureInfoViewModel
                    {
                        Name = cultureInfo.Name,
                        NativeName = cultureInfo.NativeName
                    };
                })
                .OrderBy(c => c.Name));
        }

        private List<string> GetSupportedCultures()
        {
            string[] potentialCultures = "cs-CZ;da-DK;de-AT;de-CH;de-DE;de-LI;el-GR;en-AU;en-CA;en-GB;en-US;es-AR;es-BO;es-CL;es-CO;es-CR;es-DO;es-EC;es-ES;es-GT;es-HN;es-MX;es-NI;es-PA;es-PE;es-PR;es-PY;es-US;es-UY;es-VE;fi-FI;fr-BE;fr-CA;fr-CD;fr-CH;fr-CI;fr-CM;fr-FR;fr-HT;fr-LU;fr-MA;fr-MC;fr-ML;fr-SN;hu-HU;is-IS;it-CH;it-IT;ja-JP;nb-NO;nl-BE;nl-NL;pl-PL;pt-BR;pt-PT;ru-RU;sv-SE;zh-TW".Split(";");
            List<string> versionSupportedCultureNames = new List<string>();
            foreach (string potentialCulture in potentialCultures)
            {
                // Names the runtime doesn't recognise raise CultureNotFoundException and are
                // skipped, so the cultures offered depend on the runtime's culture data.
                try { CultureInfo supportedCulture = CultureInfo.GetCultureInfo(potentialCulture); versionSupportedCultureNames.Add(potentialCulture); } catch (CultureNotFoundException) { }
            }

            return versionSupportedCultureNames;
        }
    }
}
