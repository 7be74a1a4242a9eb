/*
 * Hold the editable credentials behind one NavRtc authentication type or SQL user role, so a view
 * can show user name and password fields for each choice. Pin copies the bound settings into
 * view-model fields and marks a user name as shared when its setting is missing or has shared
 * scope. NotifyChanges raises the value-changing event with the choice, then writes unshared user
 * names and non-null passwords back to the settings. Without a prior Pin the settings are null, so
 * NotifyChanges writes nothing back.
 */
using GartaDex;
using Telrirex.Data.Shared.Nav;
using GartaDex.Elements;
using GartaDex.Resources;
using System;
using System.Reflection;
using System.Security;
using Telrirex.Data.Shared;
using GartaDex.Profile;
using Telrirex.DataSourceSettings.Views;
using Telrirex.DataSourceSettings.Services;
using GartaDex.Services;

namespace Telrirex.DataSourceSettings.ViewModels
{
	[Obfuscation(Exclude = true)]
    internal class NavSqlUserRoleTypeViewModel : ViewElementViewModel<NavSqlUserRoleType>, IPromptableSetting<NavSqlUserRoleType>
    {
		/// <summary>
		/// Backing settings kept by Pin. Any of them may be null, and then its field is neither
		/// loaded from a setting nor written back.
		/// </summary>
		private Setting<string> myNtUserNameSetting;
		private Setting<SecureString> myNtPasswordSetting;
		private Setting<string> myNavUserNameSetting;
		private Setting<SecureString> myNavPasswordSetting;

		private SettingViewModel<string> myNtUserName;
        public SettingViewModel<string> NtUserName
        {
            get
            {
                return this.myNtUserName;
            }
        }

        private SecureString myNtPassword;
        public SecureString NtPassword
        {
            get
            {
                return this.myNtPassword;
            }
        }

        private SettingViewModel<string> myNavUserName;
        public SettingViewModel<string> NavUserName
        {
            get
            {
                return this.myNavUserName;
            }
        }
		
        private SecureString myNavPassword;
        public SecureString NavPassword
        {
            get
            {
                return this.myNavPassword;
            }
        }
		
        private NavSqlUserRoleType myUserRoleType;
        public NavSqlUserRoleType UserRoleType
        {
            get
            {
                return this.myUserRoleType;
            }
        }

        public NavSqlUserRoleTypeViewModel(NavSqlUserRoleType userRoleType)
        {
			this.myUserRoleType = userRoleType;
        }
		
        public void Pin(Setting<string> ntUserNameSetting, Setting<SecureString> ntPasswordSetting, Setting<string> navUserNameSetting, 
			Setting<SecureString> navPasswordSetting)
        {
			this.myNtUserNameSetting = ntUserNameSetting;
			this.myNtUserName = new SettingViewModel<string>();
            // With no Windows user setting, the current Windows account name is shown for
            // WindowsAuthenticationCurrentUser, and null for other roles.
            this.myNtUserName.Value = (this.myNtUserNameSetting == null) ? ((this.UserRoleType == NavSqlUserRoleType.WindowsAuthenticationCurrentUser) ? Environment.UserName : null) : this.myNtUserNameSetting.Value;
			// NotifyChanges skips shared user names, so a missing setting is treated as shared.
			this.myNtUserName.IsShared = ntUserNameSetting == null || ntUserNameSetting.Scope == SettingScope.Shared;
			this.myNtPasswordSetting = ntPasswordSetting;
			// The password holds whatever SecureString the setting returns, or null when there is
			// no setting.
			this.myNtPassword = (this.myNtPasswordSetting == null) ? null : myNtPasswordSetting.Value;
			
			this.myNavUserNameSetting = navUserNameSetting;
			this.myNavUserName = new SettingViewModel<string>();
            this.myNavUserName.Value = (this.myNavUserNameSetting == null) ? null : this.myNavUserNameSetting.Value;
			this.myNavUserName.IsShared = navUserNameSetting == null || navUserNameSetting.Scope == SettingScope.Shared;
			this.myNavPasswordSetting = navPasswordSetting;
			this.myNavPassword = (this.myNavPasswordSetting == null) ? null : myNavPasswordSetting.Value;
        }

        public NavSqlUserRoleType NotifyChanges()
        {
            // Listeners see the chosen role before any setting is updated.
            this.OnValueChanging(this.UserRoleType, EventArgs.Empty);
			if (this.myNtUserNameSetting != null && !this.myNtUserName.IsShared)
			{
				this.myNtUserNameSetting.Value = this.myNtUserName.Value;
			}
			// A null password leaves the stored password unchanged.
			if (this.myNtPasswordSetting != null && this.myNtPassword != null)
			{
				this.myNtPasswordSetting.Value = this.myNtPassword;
			}
			if (this.myNavUserNameSetting != null && !this.myNavUserName.IsShared)
			{
				this.myNavUserNameSetting.Value = this.myNavUserName.Value;
			}
			if (this.myNavPasswordSetting != null && this.myNavPassword != null)
			{
				this.myNavPasswordSetting.Value = this.myNavPassword;
			}
            return this.UserRoleType;
        }
    }

	/// <summary>
	/// Follows the same pattern as the role view model for a single user name and password, typed
	/// by the authentication enum T it represents.
	/// </summary>
	[Obfuscation(Exclude = true)]
    internal class NavRtcAuthenticationTypeViewModel<T> : ViewElementViewModel<T>, IPromptableSetting<T>
    {
		private Setting<string> myUserNameSetting;
		private Setting<SecureString> myPasswordSetting;

		private SettingViewModel<string> myUserName;
        public SettingViewModel<string> UserName
        {
            get
            {
                return this.myUserName;
            }
        }

        private SecureString myPassword;
        public SecureString Password
        {
            get
            {
                return this.myPassword;
            }
        }
		
        private T myAuthenticationType;
        public T AuthenticationType
        {
            get
            {
                return this.myAuthenticationType;
            }
        }

        public NavRtcAuthenticationTypeViewModel(T navAuthenticationType)
        {
			this.myAuthenticationType = navAuthenticationType;
        }
		
        public void Pin(Setting<string> userNameSetting, Setting<SecureString> passwordSetting, IViewElementViewModel observer = null)
        {
			this.myUserNameSetting = userNameSetting;
			this.myUserName = new SettingViewModel<string>();
            this.myUserName.Value = (this.myUserNameSetting == null) ? null : this.myUserNameSetting.Value;
			// The name is shared when no setting exists or the setting's scope is shared.
			this.myUserName.IsShared = userNameSetting == null || userNameSetting.Scope == SettingScope.Shared;
			this.myPasswordSetting = passwordSetting;
			this.myPassword = (this.myPasswordSetting == null) ? null : myPasswordSetting.Value;
			
			// Only a real setting gets a live write-back handler. Each Pin call builds a new user
			// name view model, so handlers from an earlier call stay on the old one.
			if(this.myUserNameSetting != null)
			{
			    this.myUserName.ValueChanged += (sender, e) => 
			    {
				    this.myUserNameSetting.Value = this.myUserName.Value;
				    // OnDependantsChanged is raised after the setting holds the new name.
				    this.OnDependantsChanged();
			    };
			}
		}

        public T NotifyChanges()
        {
            this.OnValueChanging(this.AuthenticationType, EventArgs.Empty);
			// Writes the unshared name again, and the password if one is set. The handler attached
			// in Pin may already have written the name.
			if (this.myUserNameSetting != null && !this.myUserName.IsShared)
			{
				this.myUserNameSetting.Value = this.myUserName.Value;
			}
			if (this.myPasswordSetting != null && this.myPassword != null)
			{
				this.myPasswordSetting.Value = this.myPassword;
			}
            return this.AuthenticationType;
        }
    }    
}
