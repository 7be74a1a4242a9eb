/*
 * Drives an installer page where the user chooses the Windows account a service runs under, its
 * password, and whether to add inbound firewall rules. Each property keeps its value on the shared
 * ServiceTier model or in a local field, and copies it into a bootstrapper engine variable through
 * WriteVariable. On first read, the getters load a stored variable or fall back to a default.
 * FindUser turns an object chosen in a directory picker into an account string, which goes through
 * the RunAsAccount setter and GetRunAsAccount. Change notifications keep the dependent password
 * and account-type properties in step.
 */
using System;
using System.ComponentModel;
using System.DirectoryServices;
using System.Diagnostics.CodeAnalysis;
using System.Globalization;
using System.Reflection;
using System.Security;
using System.Windows.Forms;
using System.Windows.Input;
using CubicOrange.Windows.Forms.ActiveDirectory;
using Telrirex.Setup.BootstrapperLibrary.Models;
using Telrirex.Setup.BootstrapperLibrary.Resources;
using GartaDex;
using static Microsoft.Tools.WindowsInstallerXml.Bootstrapper.Engine;
using Telrirex.Services.Shared;

namespace Telrirex.Setup.BootstrapperLibrary.ViewModels
{
	[Obfuscation(Exclude = true)]
	[SuppressMessage( "Microsoft.Design", "CA1001:TypesThatOwnDisposableFieldsShouldBeDisposable" )]
	internal class ServiceConfigurationViewModel : ConfigurationPageViewModelBase, IDataErrorInfo
	{
		public bool AllowSelfSignedJetHubSSLCertificates
		{
			get { return ServiceTier.AllowSelfSignedJetHubSSLCertificates; }
			set
			{
				ServiceTier.AllowSelfSignedJetHubSSLCertificates = value;
				WriteVariable( "AllowSelfSignedJetHubSSLCertificates", ServiceTier.AllowSelfSignedJetHubSSLCertificates.ToString());
			}
		}

		public string RunAsAccount
		{
			get
			{
				if (ServiceTier.RunAsAccount == null)
				{
					string value;
					// A stored engine variable wins; otherwise the default goes through the
					// setter, so it is also written back to the engine and normalized by
					// GetRunAsAccount.
					if (TryReadVariable( "RunAsAccount", out value ))
						ServiceTier.RunAsAccount = value;
					else
						RunAsAccount = ServiceInstallerUtility.GetLocalizedNetworkServiceString();
				}
				return ServiceTier.RunAsAccount;
			}
			set
			{
				if (ServiceTier.RunAsAccount != value)
				{
					// The stored value can differ from the one passed in: a built-in account name
					// such as "Network Service" is saved as the localized NT Authority name, a
					// backslash, then "Network Service".
					ServiceTier.RunAsAccount = GetRunAsAccount( value );
					WriteVariable( "RunAsAccount", ServiceTier.RunAsAccount );
					// PasswordEnabled and IsUsingUserRunAsAccount both derive from the account, so
					// they are raised here to refresh the controls bound to them.
					OnPropertyChanged("PasswordEnabled");
					OnPropertyChanged( "RunAsAccount" );
					OnPropertyChanged( "IsUsingUserRunAsAccount" );
				}
			}
		}

		public SecureString RunAsPassword
		{
			get
			{
				if (ServiceTier.RunAsPassword == null)
				{
					string value;
					if (TryReadVariable( "RunAsPassword", out value ))
						ServiceTier.RunAsPassword = value.ConvertToSecureString();
					else
						RunAsPassword = string.Empty.ConvertToSecureString();
				}
				return ServiceTier.RunAsPassword;
			}
			set
			{
				if (ServiceTier.RunAsPassword != value)
				{
					ServiceTier.RunAsPassword = value;
					// The engine variable holds the password as an ordinary string, and a null
					// password is stored as an empty string.
					WriteVariable( "RunAsPassword", ( value == null ? null : value.ConvertToUnsecureString() ) ?? string.Empty );
					OnPropertyChanged( "RunAsPassword");
				}
			}
		}

		public bool PasswordEnabled
		{
			get
			{
				// Reading this property clears the password whenever a built-in account is
				// selected, so a password entered for a user account is discarded once the UI
				// rereads it.
				if (ServiceTier.IsUsingBuiltInAccount())
				{
					RunAsPassword = new SecureString();
					return false;
				}
				return true;
			}
		}

		public bool AllowNewDatabase { get; set; } = true;

		public string AllowInboundWindowsFirewallCaption { get; } = string.Format(BootstrapperResources.AllowsInboundFirewallTrafficCaptionV2, "PrinoRio");

		public bool AddWindowsFirewallRulesEnabled
		{
			// Major version 6 corresponds to Windows Vista and Server 2008; anything lower
			// disables the firewall option.
			get { return Environment.OSVersion.Version.Major >= 6; }
		}

		private bool? myAddWindowsFirewallRules;
		public bool? AddWindowsFirewallRules
		{
			get
			{
				if (myAddWindowsFirewallRules == null)
				{
					bool value;
					if (TryReadVariable( "AddWindowsFirewallRules", out value ))
						myAddWindowsFirewallRules = value;
					else
						AddWindowsFirewallRules = AddWindowsFirewallRulesEnabled;
				}
				return myAddWindowsFirewallRules;
			}
			set
			{
				// When the firewall option is disabled, the setter does nothing, so the getter
				// keeps returning null unless a stored variable was found.
				if (myAddWindowsFirewallRules != value && AddWindowsFirewallRulesEnabled)
				{
					myAddWindowsFirewallRules = value;
					// Null is stored as an empty string, and true or false as "True" or "False".
					WriteVariable( "AddWindowsFirewallRules", value == null ? string.Empty : Convert.ToString( value.Value ));
					OnPropertyChanged( "AddWindowsFirewallRules" );
				}
			}
		}

		public string AuthenticationButtonGroup
		{
			get { return "ServiceButtonGroup"; }
		}

		private ICommand myFindUserCommand;
		public ICommand FindUserCommand
		{
			get { return myFindUserCommand ?? ( myFindUserCommand = new Command( FindUser ) ); }
		}

		public bool IsUsingUserRunAsAccount => !ServiceTier.IsUsingBuiltInAccount();

		public override int PageOrder => 15;
		private ServiceTier ServiceTier { get; }

		public ServiceConfigurationViewModel(string title, ServiceTier serviceTier, Variables<string> engineVariables) : base(title, engineVariables)
		{
			if (serviceTier == null) throw new ArgumentNullException("serviceTier");

			this.ServiceTier = serviceTier;
			// Assigning through the property writes "False" to the engine variable during
			// construction, replacing any value stored earlier.
			AllowSelfSignedJetHubSSLCertificates = false;
			this.IsRequiredFieldsTagVisible = true;
		}

		public override bool IsNextEnabled => !string.IsNullOrEmpty(RunAsAccount);

		public string Error { get; private set; }

		/// <summary>
		/// Returning null for every property means IDataErrorInfo never reports a field error.
		/// </summary>
		public string this[string propertyName] => null;

		/// <summary>
		/// Climbs parent entries until it reaches the domainDNS object and returns that domain's
		/// NetBIOS name. For example, a user under an OU climbs past the OU to its DC entry.
		/// </summary>
		private string GetDomainName(DirectoryEntry entry)
		{
			if (entry.SchemaClassName == "domainDNS")
				return entry.GetNetbiosName();
			return GetDomainName(entry.Parent);
		}

		private void FindUser()
		{
			using (var directoryObjectPickerDialog = new DirectoryObjectPickerDialog())
			{
				directoryObjectPickerDialog.AllowedObjectTypes = ObjectTypes.Users | ObjectTypes.WellKnownPrincipals;
				directoryObjectPickerDialog.DefaultObjectTypes = ObjectTypes.Users;
				directoryObjectPickerDialog.AllowedLocations = Locations.LocalComputer | Locations.EnterpriseDomain;
				directoryObjectPickerDialog.DefaultLocations = Locations.EnterpriseDomain;
				directoryObjectPickerDialog.MultiSelect = false;

				if ( directoryObjectPickerDialog.ShowDialog() == DialogResult.OK )
				{
					var directoryObject = directoryObjectPickerDialog.SelectedObject;
					try
					{
						using (var entry = new DirectoryEntry(directoryObject.Path))
						{
							string domainName;
							string samAccountName;
							switch (entry.SchemaClassName)
							{
								// Lowercase "user" is the LDAP schema class for domain accounts,
								// while "User" below is the WinNT class for local accounts, whose
								// parent entry is the computer.
								case "user":
									samAccountName = entry.Properties[ "sAMAccountName" ].Value as string;
									domainName = GetDomainName(entry.Parent);
									RunAsAccount = domainName + @"\" + samAccountName;
									break;
								case "domainDNS":
								// These objects have no usable sAMAccountName path, so the
								// picker's display name is used in title case.
								case "foreignSecurityPrincipal":
									RunAsAccount = GetTitleCase( directoryObject.Name );
									break;
								case "User":
									samAccountName = entry.Properties[ "name" ].Value as string;
									domainName = entry.Parent.Name;
									RunAsAccount = domainName + @"\" + samAccountName;
									break;
								default:
									throw new ArgumentException("Invalid object selected");
							}
						}
					} catch ( Exception )
					{
						// Any failure while binding or reading properties, including the default
						// branch's exception, falls back to the picker's display name.
						RunAsAccount = GetTitleCase( directoryObject.Name );
					}
				}
			}
		}

		private string GetRunAsAccount( string account )
		{
			// Each built-in name is title-cased before comparison, matching the form GetTitleCase
			// gives picker names. For example, "System" matches "SYSTEM" after title-casing.
			if (account.IsEquivalentTo( GetTitleCase( ServiceInstallerUtility.GetLocalizedNetworkServiceString() ) ) ||
				account.IsEquivalentTo( GetTitleCase( "SYSTEM" ) ) ||
				account.IsEquivalentTo( GetTitleCase( ServiceInstallerUtility.GetLocalizedLocalServiceString() ) ) )
					return ServiceInstallerUtility.GetLocalizedNtAuthorityString() + "\\" + account;
			return account;
		}

		private string GetTitleCase( string value )
		{
			var culture = CultureInfo.InstalledUICulture;
			var textInfo = culture.TextInfo;
			// Lowering first is needed because ToTitleCase leaves all-caps words unchanged. For
			// example, "NETWORK SERVICE" becomes "network service" and then "Network Service",
			// using the OS install culture.
			return textInfo.ToTitleCase( value.ToLower( culture ) );
		}
	}
}
