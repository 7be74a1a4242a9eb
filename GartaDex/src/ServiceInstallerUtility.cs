/*
 * Maps the operating system's install UI language to localized names of built-in Windows accounts:
 * the authority prefix, the local service account and the network service account. Each of the
 * three static methods switches on the two-letter ISO code of CultureInfo.InstalledUICulture. Each
 * returns German, French, Italian or Spanish text for those codes and English text for every other
 * language. No state is shared, so the methods can be called in any order and independently.
 */
using System.Globalization;
using System.Linq.Expressions;
using System.Security.Principal;


namespace GartaDex
{
    public class ServiceInstallerUtility
    {
        #region Constants

        /// <summary>
        /// SYSTEM is public and has no per-language variants here, unlike the authority and the two
        /// service accounts.
        /// </summary>
        public const string System = "SYSTEM";
        private const string EnglishNtAuthority = "NT AUTHORITY";
        private const string EnglishLocalService = "LOCAL SERVICE";
        private const string EnglishNetworkService = "NETWORK SERVICE";
        private const string GermanLanguageCode = "de";
        private const string GermanNtAuthority = "NT-AUTORITÄT";
        private const string GermanLocalService = "LOKALER DIENST";
        private const string GermanNetworkService = "NETZWERKDIENST";
        private const string FrenchLanguageCode = "fr";
        /// <summary>
        /// The French authority value as shown on French installations.
        /// </summary>
        private const string FrenchNtAuthority = "AUTORITE NT";
        private const string FrenchLocalService = "SERVICE LOCAL";
        private const string FrenchNetworkService = "SERVICE RÉSEAU";
        private const string ItalianLanguageCode = "it";
        /// <summary>
        /// The Italian and Spanish authority values equal the English text, so those cases return
        /// the same string as the fallback.
        /// </summary>
        private const string ItalianNtAuthority = "NT AUTHORITY";
        private const string ItalianLocalService = "SERVIZIO LOCALE";
        private const string ItalianNetworkService = "SERVIZIO DI RETE";
        private const string SpanishLanguageCode = "es";
        private const string SpanishNtAuthority = "NT AUTHORITY";
        /// <summary>
        /// Kept as written; the account name lookup must match this exact text.
        /// </summary>
        private const string SpanishLocalService = "SERVICIO LOC";
        private const string SpanishNetworkService = "SERVICIO DE RED";

        #endregion

        /// <summary>
        /// Returns the authority part of a built-in account name; for example, a German install
        /// reports "de" and gets "NT-AUTORITÄT".
        /// </summary>
        public static string GetLocalizedNtAuthorityString()
        {
            // Uses the OS install language rather than the current thread culture; languages not
            // listed fall back to English names.
            switch (CultureInfo.InstalledUICulture.TwoLetterISOLanguageName)
            {
                case GermanLanguageCode:
                    return GermanNtAuthority;

                case FrenchLanguageCode:
                    return FrenchNtAuthority;

                case ItalianLanguageCode:
                    return ItalianNtAuthority;

                case SpanishLanguageCode:
                    return SpanishNtAuthority;
            }

            return EnglishNtAuthority;
        }

        /// <summary>
        /// Uses the same language selection as the authority method; a Portuguese install ("pt")
        /// matches no case and gets "LOCAL SERVICE".
        /// </summary>
        public static string GetLocalizedLocalServiceString()
        {
            switch (CultureInfo.InstalledUICulture.TwoLetterISOLanguageName)
            {
                case GermanLanguageCode:
                    return GermanLocalService;

                case FrenchLanguageCode:
                    return FrenchLocalService;

                case ItalianLanguageCode:
                    return ItalianLocalService;

                case SpanishLanguageCode:
                    return SpanishLocalService;
            }

            return EnglishLocalService;
        }

        /// <summary>
        /// Uses the same four-language switch; a French install ("fr") gets "SERVICE RÉSEAU".
        /// </summary>
        public static string GetLocalizedNetworkServiceString()
        {
            switch (CultureInfo.InstalledUICulture.TwoLetterISOLanguageName)
            {
                case GermanLanguageCode:
                    return GermanNetworkService;

                case FrenchLanguageCode:
                    return FrenchNetworkService;

                case ItalianLanguageCode:
                    return ItalianNetworkService;

                case SpanishLanguageCode:
                    return SpanishNetworkService;
            }

            // Reached for English and for any language not listed above.
            return EnglishNetworkService;
        }
    }
}
