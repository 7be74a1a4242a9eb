/*
 * Holds the default administrator account for the selected authentication type and validates its
 * fields. Under WindowsOnly the constructor fills Domain, Username and the full name from the
 * current Windows account; under Office365 the account is O365Upn, which DisplayName then shows.
 * Edits to FullName, O365Upn and Password call the optional callback passed to the constructor, so
 * the owning page can re-check its Next button. IDataErrorInfo messages come only under
 * SingleSignOn, and each field is skipped on its first query after construction or
 * ResetValidation.
 */
using CubicOrange.Windows.Forms.ActiveDirectory;
using Telrirex.Setup.BootstrapperLibrary.Resources;
using GartaDex;
using System;
using System.ComponentModel;
using System.DirectoryServices.AccountManagement;
using System.Reflection;
using System.Security.Principal;

namespace Telrirex.Setup.BootstrapperLibrary.ViewModels
{
	[Obfuscation(Exclude = true)]
	class DefaultAdminUserViewModel : PropertyNotifyBase, IDataErrorInfo
	{
		private string myO365Upn;
		private string myFullName;
		private string myPassword;
		private string myUsername;
		private string myEmailAddress;
		private ServiceAuthenticationType myAuthenticationType;
		private Action myOnChangeNextEnabled;

		public string FullName
		{
			get
			{
				return myFullName;
			}
			set
			{
				// Writes are dropped unless the type is Office365 or SingleSignOn, so under
				// WindowsOnly the name found by the constructor stays; accepted writes always
				// notify, with no equality check.
				if (AuthenticationType == ServiceAuthenticationType.Office365 || AuthenticationType == ServiceAuthenticationType.SingleSignOn)
				{
					myFullName = value;
					OnPropertyChanged("FullName");
					OnChangeNextEnabled();
				}
			}
		}
		public string O365Upn
		{
			get
			{
				return myO365Upn;
			}
			set
			{
				if (value != myO365Upn)
				{
					myO365Upn = value;
					OnPropertyChanged("O365Upn");
					OnPropertyChanged("DisplayName");
					OnChangeNextEnabled();
				}
			}
		}
		public string DisplayName
		{
			get
			{
				// Otherwise Domain and Username are joined by a backslash, so "CORP" and "admin"
				// give "CORP\admin"; Domain is set only under WindowsOnly, so other types get an
				// empty domain part.
				if (AuthenticationType == ServiceAuthenticationType.Office365)
					return O365Upn;
				else
					return $"{Domain}\\{Username}";
			}
		}
		public ServiceAuthenticationType AuthenticationType
		{
			get
			{
				return myAuthenticationType;
			}
			set
			{
				if (value != myAuthenticationType)
				{
					myAuthenticationType = value;
					OnPropertyChanged("AuthenticationType");
					OnPropertyChanged("DisplayName");
				}
			}
		}
		public string Domain { get; }
		public string Username
		{
			get { return myUsername; }
			set
			{
				if (value != myUsername)
				{
					myUsername = value;
					OnPropertyChanged("Username");
					OnPropertyChanged("DisplayName");
				}
			}
		}
		public string EmailAddress
		{
			get { return myEmailAddress; }
			set
			{
				if (value != myEmailAddress)
				{
					myEmailAddress = value;
					OnPropertyChanged("EmailAddress");
				}
			}
		}
		public string Password
		{
			get { return myPassword; }
			set
			{
				if (value != myPassword)
				{
					myPassword = value;
					OnPropertyChanged("Password");
					OnChangeNextEnabled();
				}
			}
		}
		/// <summary>
		/// Only Office365 adds a rule here, requiring a non-empty UPN; every other type counts as
		/// valid.
		/// </summary>
		public bool IsValid => AuthenticationType != ServiceAuthenticationType.Office365 ||
			!string.IsNullOrEmpty(O365Upn);

		private bool HasUsernameValidated { get; set; }
		private bool HasFullNameValidated { get; set; }
		private bool HasEmailValidated { get; set; }
		private bool HasPasswordValidated { get; set; }

		public DefaultAdminUserViewModel(ServiceAuthenticationType authenticationType, Action onChangeNextEnabled = null)
		{
			AuthenticationType = authenticationType;
			myOnChangeNextEnabled = onChangeNextEnabled;

			if (AuthenticationType == ServiceAuthenticationType.WindowsOnly)
			{
				Domain = Environment.UserDomainName;
				Username = Environment.UserName;

				try
				{
					// A domain name equal to the machine name means a local account, so the
					// machine store is searched; otherwise a domain context is used.
					using (var context = StringExtensions.IsEquivalentTo(Domain, Environment.MachineName) ? new PrincipalContext(ContextType.Machine) : EnvironmentUtility.GetDomainPrincipalContext())
					{
						using (var principal = UserPrincipal.FindByIdentity(context, Username))
						{
							// The backing field is assigned directly because the FullName setter
							// ignores writes under WindowsOnly; any lookup failure is swallowed
							// and leaves the full name null.
							myFullName = principal?.DisplayName;
						}
					}
				}
				catch { }
			}
		}

		/// <summary>
		/// After this, the next indexer query for each field returns null once more before real
		/// messages resume.
		/// </summary>
		public void ResetValidation()
		{
			HasEmailValidated = false;
			HasFullNameValidated = false;
			HasUsernameValidated = false;
			HasPasswordValidated = false;
		}
		public string ValidateUsername()
		{
			return string.IsNullOrWhiteSpace(Username) ? BootstrapperResources.UsernameRequiredMessage : null;
		}
		public string ValidateFullName()
		{
			return string.IsNullOrWhiteSpace(FullName) ? BootstrapperResources.FullNameRequiredMessage : null;
		}
		public string ValidateEmailAddress()
		{
			if (string.IsNullOrWhiteSpace(EmailAddress))
				return BootstrapperResources.EmailRequiredMessage;
			if (!EmailAddress.IsEmailAddress())
				return BootstrapperResources.EmailCorrectFormatRequiredMessage;
			return null;
		}
		public string ValidatePassword()
		{
			if (string.IsNullOrWhiteSpace(Password))
				return BootstrapperResources.PasswordRequiredMessage;
			if (!Password.IsValidPasswordFormat())
				return BootstrapperResources.PasswordCorrectFormatRequiredMessage;
			return null;
		}

		#region IDataErrorInfo
		public string Error { get; private set; }
		public string this[string propertyName]
		{
			get
			{
				// Under other types this indexer returns null even for blank fields.
				if (AuthenticationType == ServiceAuthenticationType.SingleSignOn)
				{
					if (propertyName == "Username")
					{
						if (HasUsernameValidated)
							return ValidateUsername();
						else
							HasUsernameValidated = true;
					}
					else if (propertyName == "FullName")
					{
						if (HasFullNameValidated)
							return ValidateFullName();
						else
							HasFullNameValidated = true;
					}
					else if (propertyName == "EmailAddress")
					{
						if (HasEmailValidated)
							return ValidateEmailAddress();
						else
							HasEmailValidated = true;
					}
					else if (propertyName == "Password")
					{
						if (HasPasswordValidated)
							return ValidatePassword();
						else
							HasPasswordValidated = true;
					}
				}
				return null;
			}
		}
		#endregion

		private void OnChangeNextEnabled()
		{
			myOnChangeNextEnabled?.Invoke();
		}
	}
}
