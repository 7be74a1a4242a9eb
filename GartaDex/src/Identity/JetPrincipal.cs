/*
 * A claims principal whose typed properties read claims such as the tenant and user GUIDs, the
 * login name and the roles, and throw InvalidOperationException when a required claim is missing
 * or malformed. Each public constructor builds or copies an identity and then runs
 * ValidateRequiredClaims, so an instance exists only if it carries the required claims, a known
 * identity provider and the expected name and role claim types. Principals in the idsrv_to_service
 * role skip that check, and so does the shared Anonymous instance, whose private constructor never
 * validates.
 */
using System;
using System.Collections.Concurrent;
using System.Linq;
using System.Security.Principal;
using System.Security.Claims;
using GartaDex.DomainManagement;
using System.Security.Cryptography;

namespace GartaDex.Identity
{
	public class JetPrincipal : ClaimsPrincipal
	{
		public Guid TenantUuid => GetRequiredGuidClaim("tid");
		public Guid UserUuid => GetRequiredGuidClaim("uid");
		public bool IsAdmin => HasClaim("role", "admin");
		public string LoginUsername => GetRequiredClaim("jst_login_username");
		public string Upn => GetOptionalClaim("upn");
		public string Email => GetOptionalClaim("email");
		public string FullName => GetOptionalClaim("full_name");
		public string Subject => GetRequiredClaim("sub");
		/// <summary>
		/// The claim holds the enum's integer value, as the third constructor writes it;
		/// non-numeric text makes int.Parse throw FormatException.
		/// </summary>
		public ServiceAuthenticationType AuthenticationType => (ServiceAuthenticationType)int.Parse(GetRequiredClaim("auth_type"));

		/// <summary>
		/// ToString recognises this instance by reference.
		/// </summary>
		public static JetPrincipal Anonymous { get; } = new JetPrincipal();

		public JetPrincipal(ClaimsPrincipal claimsPrincipal):base(claimsPrincipal)
		{
			ValidateRequiredClaims();
		}

		public JetPrincipal(ClaimsIdentity claimsIdentity)
		{
			// The identity is rebuilt with jst_login_username as name claim type and role as role
			// claim type, because validation rejects any other types and Name and IsInRole read
			// those claims.
			var newClaimsIdentity = new ClaimsIdentity(claimsIdentity.Claims, claimsIdentity.AuthenticationType, "jst_login_username", "role");
			AddIdentity(newClaimsIdentity);

			ValidateRequiredClaims();
		}

		public JetPrincipal(Guid userUuid, Guid tenantUuid, string currentLoginIdentityProvider, IClaimsResolver defaultLoginResolver, ServiceAuthenticationType authenticationType, bool isAdmin = false, string loginUserName = "")
		{
			if (defaultLoginResolver == null) throw new ArgumentNullException(nameof(defaultLoginResolver));
			if (string.IsNullOrEmpty(currentLoginIdentityProvider))
			{
				throw new InvalidOperationException("Identity provider is required.");
			}

			var identity = new ClaimsIdentity(currentLoginIdentityProvider, "jst_login_username", "role");
			identity.AddClaim(new Claim("tid", tenantUuid.ToString()));
			identity.AddClaim(new Claim("uid", userUuid.ToString()));
			identity.AddClaim(new Claim("auth_type", ((int)authenticationType).ToString()));
			// An empty loginUserName falls back to the resolver, while sub and name below always
			// take the resolver's value, so with an override the login name and the subject can
			// differ.
			identity.AddClaim(new Claim("jst_login_username", string.IsNullOrEmpty(loginUserName) ? defaultLoginResolver.GetLoginUsername() : loginUserName));
			identity.AddClaim(new Claim("upn", defaultLoginResolver.GetUpn()));
			identity.AddClaim(new Claim("email", defaultLoginResolver.GetEmail()));
			identity.AddClaim(new Claim("full_name", defaultLoginResolver.GetFullName()));
			identity.AddClaim(new Claim("sub", defaultLoginResolver.GetLoginUsername()));
			identity.AddClaim(new Claim("idp", currentLoginIdentityProvider));
			identity.AddClaim(new Claim("name", defaultLoginResolver.GetLoginUsername()));
			// Every principal built here gets the user role; admin is added as a second role
			// claim, which IsAdmin tests by exact value.
			identity.AddClaim(new Claim("role", "user"));
			if (isAdmin)
			{
				identity.AddClaim(new Claim("role", "admin"));
			}
			AddIdentity(identity);

			ValidateRequiredClaims();
		}

		private JetPrincipal() : base(new ClaimsIdentity())
		{
		}

		public string GetUnqualifiedUsername()
		{
			if (LoginUsername.Contains('\\'))
			{
				return LoginUsername.Split('\\')[1];
			}
			else
			{
				return LoginUsername;
			}
		}

		public string GetDomain()
		{
			if (LoginUsername.Contains('\\'))
			{
				return LoginUsername.Split('\\')[0];
			}
			if (LoginUsername.Contains('@'))
			{
				return LoginUsername.Split('@').Last();
			}

			return "JetBasicUser";
		}

		public override string ToString()
		{
			try
			{
				// Both cases come first because these principals may lack the required claims that
				// the getters below demand.
				if (this == Anonymous)
				{
					return "Anonymous principal";
				}
				else if (IsInRole("idsrv_to_service"))
				{
					return "idsrv_to_service principal.";
				}
				return string.Join(System.Environment.NewLine, new string[]
				{
					$"TenantUuid: {TenantUuid}",
					$"UserUuid: {UserUuid}",
					$"IsAdmin: {IsAdmin}",
					$"LoginUsername: {LoginUsername}",
					$"Upn: {Upn}",
					$"Email: {Email}",
					$"FullName: {FullName}",
					$"Subject: {Subject}",
					$"Idp: {GetRequiredClaim("idp")}",
					$"AuthenticationType: {AuthenticationType}",
					$"Roles: {string.Join(",", FindAll("role").Select(c => c.Value))}",
				});

			}
			catch
			{
				// Any getter exception, such as a missing claim or a bad GUID or number, collapses
				// to this fixed text, so ToString does not throw.
				return "JetPrincipal";
			}
		}

		#region private methods

		/// <summary>
		/// An empty value counts as missing, not only an absent claim.
		/// </summary>
		private string GetRequiredClaim(string claimType)
		{
			var value = GetOptionalClaim(claimType);
			if (!string.IsNullOrEmpty(value))
			{
				return value;
			}
			throw new InvalidOperationException($"{claimType} claim is required.");
		}

		private Guid GetRequiredGuidClaim(string claimType)
		{
			if (System.Guid.TryParse(GetRequiredClaim(claimType), out Guid value))
			{
				return value;
			}
			throw new InvalidOperationException($"Claim type {claimType} must be a guid.");
		}

		private string GetOptionalClaim(string claimType)
		{
			return FindFirst(claimType)?.Value;
		}

		private void ValidateRequiredClaims()
		{
			if (IsInRole("idsrv_to_service"))
			{
				return;
			}

			GetRequiredGuidClaim("tid");
			GetRequiredGuidClaim("uid");
			GetRequiredClaim("jst_login_username");
			GetRequiredClaim("sub");
			var identityProvider = GetRequiredClaim("idp");
			// Only values matching one of these four providers through IsEquivalentTo pass.
			if (!identityProvider.IsEquivalentTo("aad") && !identityProvider.IsEquivalentTo("Windows") && !identityProvider.IsEquivalentTo("Jet") && !identityProvider.IsEquivalentTo("Platform"))
			{
				throw new InvalidOperationException($"Unknown identity provider {identityProvider}.");
			}
			// Both are evaluated so that any exception they raise surfaces during construction
			// instead of later.
			GetDomain();
			GetUnqualifiedUsername();
			if (!(base.Identity is ClaimsIdentity claimsIdentity))
			{
				throw new InvalidOperationException("Identity must be a claims identity.");
			}
			if (!claimsIdentity.NameClaimType.IsEquivalentTo("jst_login_username"))
			{
				throw new InvalidOperationException("NameClaimType must be jst_login_username.");
			}
			if (!claimsIdentity.RoleClaimType.IsEquivalentTo("role"))
			{
				throw new InvalidOperationException("RoleClaimType must be role.");
			}
		}
		#endregion
	}
}
