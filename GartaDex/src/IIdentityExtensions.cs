using System.Security.Principal;

namespace GartaDex
{
	internal static class IIdentityExtensions
	{
		/// <summary>
		/// Extracts the domain from the name of the user.
		/// </summary>
		/// <param name="identity"></param>
		/// <returns>The domain of the user if it could be parsed else an empty string</returns>
		public static string GetDomain(this IIdentity identity)
		{
			if (string.IsNullOrEmpty(identity.Name)) return string.Empty;

			string userName = identity.Name;
			int slashIndex = userName.IndexOf("\\");
			// DOMAIN\username
			if (slashIndex >= 0)
			{
				return userName.Substring(0, slashIndex);
			}
			// username@domain.tld
			else
			{
				int atIndex = userName.IndexOf("@");
				if (atIndex >= 0)
				{
					// Takes everything after the first at sign, so "a@b@c" gives "b@c".
					return userName.Substring(atIndex + 1);
				}
				else
				{
					// No domain could be found
					return string.Empty;
				}
			}
		}

		/// <summary>
		/// Extracts the user name from the name of the user.
		/// Usernames come in either the form DOMAIN\Username or Username@domain.tld format.
		/// </summary>
		/// <param name="identity"></param>
		/// <returns>The username if it could be parsed else an empty string</returns>
		public static string GetUsername(this IIdentity identity)
		{
			if (string.IsNullOrEmpty(identity.Name)) return string.Empty;

			string userName = identity.Name;
			int slashIndex = userName.IndexOf("\\");
			// DOMAIN\username
			if (slashIndex >= 0)
			{
				// Skips the backslash itself: "CORP\alice" gives "alice".
				return userName.Substring(slashIndex + 1, userName.Length - slashIndex - 1);
			}
			// username@domain.tld
			else
			{
				int atIndex = userName.IndexOf("@");
				if (atIndex >= 0)
				{
					// A bare name with neither separator gives an empty string, not the name.
					return userName.Substring(0, atIndex);
				}
				else
				{
					// No domain could be found
					return string.Empty;
				}
			}
		}
	}
}
