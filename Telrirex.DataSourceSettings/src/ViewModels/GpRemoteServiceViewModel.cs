/*
 * Builds the settings pages for a GP remote service data source and links authentication edits to
 * the connection page. When the user name, the password or the derived domain changes, the
 * connection page is told to reload its companies.
 */
using System.Collections.Generic;
using System.ComponentModel;
using System.Reflection;
using Telrirex.Data.Shared.Ado;
using GartaDex.Resources;

namespace Telrirex.DataSourceSettings.ViewModels
{
	[Obfuscation(Exclude = true)]
	internal class GpRemoteServiceViewModel : RemoteServiceViewModelBase
	{
		#region Constructor

		public GpRemoteServiceViewModel(GpRemoteServiceDataSourceInfo info)
			: base(info)
		{
		}

		#endregion

		#region Members

		public new GpRemoteServiceDataSourceInfo Info => (GpRemoteServiceDataSourceInfo)base.Info;

		private RemoteServiceConnectionViewModel ConnectionViewModel { get; set; }

		#endregion

		#region Pages

		/// <summary>
		/// ConnectionViewModel is assigned here, so the change handler depends on this method
		/// having run; each call builds new pages and replaces it.
		/// </summary>
		protected override IEnumerable<IPageViewModel> GetPages()
		{
			var authentication = new GpRemoteServiceAuthenticationViewModel(Info, StringResources.AuthenticationHeader,
			                                                                StringResources.AuthenticationCaption);
			authentication.UserName.PropertyChanged += AuthenticationViewModel_PropertyChanged;
			authentication.Password.PropertyChanged += AuthenticationViewModel_PropertyChanged;
			authentication.PropertyChanged += AuthenticationViewModel_PropertyChanged;

			ConnectionViewModel = new RemoteServiceConnectionViewModel(Info, true);

			return new List<IPageViewModel>
			       {
				       new GeneralViewModel(Info, StringResources.GeneralDataSourcesHeader,
				                            StringResources.GeneralCaption),
				       authentication,
					   ConnectionViewModel,
				       new GpDisplayViewModel(Info, StringResources.DisplayHeader, StringResources.DisplayCaption)
			       };
		}

		private void AuthenticationViewModel_PropertyChanged(object sender, PropertyChangedEventArgs e)
		{
			// Only changes to a setting's Value or to Domain count; any other property change is
			// ignored.
			if (e.PropertyName == nameof(SettingViewModel<string>.Value) || e.PropertyName == nameof(GpRemoteServiceAuthenticationViewModel.Domain))
			{
				ConnectionViewModel.ReloadCompanies = true;
			}
		}

		#endregion
	}
}
