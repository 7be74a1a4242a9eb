using GartaDex;

namespace Telrirex.Data.Shared.Nav
{
	/// <summary>
	/// Information about a language in NAV.
	/// </summary>
	public struct NavLanguageInfo
	{
		/// <summary>
		/// Gets the Language Identifier.
		/// </summary>
		public int LCID
		{
			get;
			private set;
		}

		/// <summary>
		/// Gets the NAV Language code.
		/// </summary>
		public string Code
		{
			get;
			private set;
		}

		/// <summary>
		/// Constructs a new instance of the NavLanguageInfo struct.
		/// </summary>
		/// <param name="lcid">The Language Identifier</param>
		/// <param name="code">The NAV Language code.</param>
		public NavLanguageInfo(int lcid, string code)
			: this()
		{
			LCID = lcid;
			Code = code;
		}

		/// <summary>
		/// Checks if the provided object is equal to the current one.
		/// </summary>
		/// <param name="obj">The object to compare to.</param>
		/// <returns>True if they're equal, false otherwise.</returns>
		public override bool Equals(object obj)
		{
			if (obj == null)
			{
				return false;
			}

			// Code equality uses IsEquivalentTo, but the hash uses only LCID so it stays
			// consistent however codes are compared.
			if (obj is NavLanguageInfo)
			{
				var compareTo = (NavLanguageInfo)obj;
				if (LCID == compareTo.LCID)
				{
					return Code.IsEquivalentTo(compareTo.Code);
				}
			}

			return false;
		}

		/// <summary>
		/// Gets the hash code of the current object.
		/// </summary>
		/// <returns>The hash code value.</returns>
		public override int GetHashCode()
		{
			return LCID.GetHashCode();
		}

		/// <summary>
		/// Converts the NavLanguageInfo object to a string.
		/// </summary>
		/// <returns>The LanguageInfo object represented as a string.</returns>
		public override string ToString()
		{
			// The no-load language is shown by code alone because LCID 0 is not passed to
			// CultureInfo.
			if (Equals(NoLoadLanguage))
			{
				return Code;
			}
			else
			{
				// CultureInfo throws CultureNotFoundException for an LCID the system does not
				// know.
				var culture = new System.Globalization.CultureInfo(LCID);
				return Code + " - " + culture.DisplayName;
			}
		}

		/// <summary>
		/// Gets a NavLanguageInfo that represents a language that shouldn't be loaded, such as DEVELOPE.
		/// </summary>
		public static NavLanguageInfo NoLoadLanguage = new NavLanguageInfo(0, "000");
	}
}
