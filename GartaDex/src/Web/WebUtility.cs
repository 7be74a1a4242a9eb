using System;
using System.Collections.Generic;
using System.Globalization;
using System.Text.RegularExpressions;
using System.Threading;

namespace GartaDex.Web
{
	public static class WebUtility
	{
		public const string AcceptLanguageHeaderName = "accept-language";

		public static List<string> GetBrowserAcceptedLanguages(string acceptedLanguageHeaderValue)
		{
			if (string.IsNullOrEmpty(acceptedLanguageHeaderValue))
			{
				// An empty header is rejected with ArgumentNullException, the same as null.
				throw new ArgumentNullException("acceptedLanguageHeaderValue");
			}

			// See https://www.w3.org/International/questions/qa-lang-priorities.en.html#quality
			MatchCollection acceptedLanguages = Regex.Matches(acceptedLanguageHeaderValue, @"(?<acceptedLanguage>[a-zA-Z]{2}(-[a-zA-Z]{2})?)");
			// Only two-letter codes with an optional two-letter region match. Quality weights are
			// ignored and the header order is kept. "de-de,en;q=0.5" gives ["de-DE", "en"].
			var result = new List<string>();
			foreach (Match acceptedLanguageMatch in acceptedLanguages)
			{
				string acceptedLanguageName = acceptedLanguageMatch.Groups["acceptedLanguage"].Value;
				// convert culture to correct case
				var splittedCultureName = acceptedLanguageName.Split('-');
				if (splittedCultureName.Length == 2)
				{
					// Only the region is uppercased; the language keeps the case it had in the
					// header.
					acceptedLanguageName = $"{splittedCultureName[0]}-{splittedCultureName[1].ToUpper()}";
				}
				result.Add(acceptedLanguageName);
			}
			return result;
		}

		/// <summary>
		/// Sets the culture for the current thread
		/// Satellite assemblies for a neutral culture are not supported
		/// </summary>
		/// <param name="culture">e.g. de-DE</param>
		public static void SetThreadCulture(string culture)
		{
			if (!string.IsNullOrWhiteSpace(culture))
			{
				// GetCultureInfo throws CultureNotFoundException for an unknown name.
				CultureInfo cultureInfo = System.Globalization.CultureInfo.GetCultureInfo(culture);
				Thread.CurrentThread.CurrentUICulture = cultureInfo;

				// Satellite assemblies for a neutral culture are not supported
				if (!cultureInfo.IsNeutralCulture)
				{
					// A neutral culture such as "de" sets only the UI culture. The previous
					// CurrentCulture stays in place for formatting.
					Thread.CurrentThread.CurrentCulture = cultureInfo;
				}
			}
		}
	}
}
