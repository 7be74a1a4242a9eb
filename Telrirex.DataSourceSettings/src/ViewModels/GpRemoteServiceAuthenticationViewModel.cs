/*
 * Authentication page for a GP remote service data source that binds user name and password to
 * Info and keeps a Domain value derived from the user id. The domain logic lives in extension
 * methods for IDomainViewModel.
 */
using System.Reflection;
using TalbeTia.UI.ViewModels;
using Telrirex.Data.Shared.Ado;
using GartaDex;
using GartaDex.Resources;

namespace Telrirex.DataSourceSettings.ViewModels
{
	[Obfuscation(Exclude = true)]
	internal class GpRemoteServiceAuthenticationViewModel : PageViewModel, IDomainViewModel
	{
		#region Constructor

		public GpRemoteServiceAuthenticationViewModel(GpRemoteServiceDataSourceInfo info, string header, string caption)
			: base(header, caption)
		{
			Info = info;
			// The legacy upgrade runs first, so SetDomain works on the user id after any rewrite.
			this.UpgradeLegacyDomainSetting(info.Domain, info.UserId);
			this.SetDomain(info.UserId.Value);
		}

		#endregion

		#region Authentication

		private SettingViewModel<string> myUserName;

		public SettingViewModel<string> UserName
		{
			get
			{
				if (myUserName == null)
				{
					myUserName = new SettingViewModel<string>
					             {
						             Value = Info.UserId,
						             IsShared = Info.UserId.Scope == SettingScope.Shared
					             };

					// Besides storing the new user id, each edit recomputes Domain from it.
					myUserName.ValueChanging += (sender, e) =>
					                            {
						                            Info.UserId.Value = e.Value;
						                            this.SetDomain(e.Value);
					                            };
				}

				return myUserName;
			}
		}

		private SettingViewModel<string> myPassword;

		public SettingViewModel<string> Password
		{
			get
			{
				if (myPassword == null)
				{
					myPassword = new SettingViewModel<string>
					             {
						             Value = Info.Password.Value,
						             IsShared = Info.Password.Scope == SettingScope.Shared
					             };

					myPassword.ValueChanging += (sender, e) =>
					                            {
						                            Info.Password.Value = e.Value;
					                            };
				}

				return myPassword;
			}
		}

		private string myDomain;

		public string Domain
		{
			get { return myDomain; }
			set
			{
				// Raises a change only when the value really differs; GpRemoteServiceViewModel
				// watches this notification to flag company reloading.
				if (myDomain != value)
				{
					myDomain = value;
					OnPropertyChanged(nameof(Domain));
				}
			}
		}

		#endregion

		#region Members

		private GpRemoteServiceDataSourceInfo Info { get; set; }

		#endregion
	}
}
