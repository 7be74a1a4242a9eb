/*
 * Builds the page list for a GP data source's settings, with every page working on the same info
 * object. The pages are, in order, general, authentication, connection, display and advanced. A
 * Value change on the authentication page's user name, password or Windows authentication wrapper
 * marks the connection page's company list for reloading.
 */
using Telrirex.Data;
using Telrirex.Data.Ado;
using Telrirex.Data.Shared;
using Telrirex.Data.Shared.Ado;
using GartaDex;
using GartaDex.Resources;
using System.Collections.Generic;
using System.ComponentModel;
using System.Reflection;
using System.Windows;

namespace Telrirex.DataSourceSettings.ViewModels
{
  [Obfuscation(Exclude = true)]
  internal class GpViewModel : DataSourceViewModel

  {
    public GpDataSourceInfo Info => (GpDataSourceInfo)base.Info;

    GpConnectionViewModel ConnectionViewModel { get; set; }
    Window Owner { get; set; }
    public GpViewModel(GpDataSourceInfo info, Window owner): base(info)
    {
      Owner = owner;
    }

    void AuthenticationViewModel_PropertyChanged(object sender, PropertyChangedEventArgs e)
    {
      // Only a change to a wrapper's Value property counts, and any other property notification is
      // ignored.
      if (e.PropertyName == "Value")
      {
        // Only the company list is marked here. ReloadDynamicsDbs is left as it is.
        ConnectionViewModel.ReloadCompanies = true;
      }
    }

    protected override IEnumerable<IPageViewModel> GetPages()
    {
      // Kept in a property so the handler above can reach it. Each call to GetPages replaces it.
      ConnectionViewModel =
        new GpConnectionViewModel(
          Info,
          StringResources.ConnectionHeader,
          StringResources.ConnectionCaption);

      var authenticationViewModel = new AuthenticationViewModel(
        Info,
        StringResources.AuthenticationHeader,
        StringResources.AuthenticationCaption);

      // Reading these properties creates the wrappers, so UserName and Password exist before the
      // Windows authentication handler reads their fields.
      authenticationViewModel.UserName.PropertyChanged += AuthenticationViewModel_PropertyChanged;
      authenticationViewModel.Password.PropertyChanged += AuthenticationViewModel_PropertyChanged;
      authenticationViewModel.WindowsAuthentication.PropertyChanged += AuthenticationViewModel_PropertyChanged;

      return new List<IPageViewModel>
      {
        new GeneralViewModel(
          Info,
          StringResources.GeneralDataSourcesHeader,
          StringResources.GeneralCaption),

        authenticationViewModel,

        ConnectionViewModel,

        new GpDisplayViewModel(
          Info,
          StringResources.DisplayHeader,
          StringResources.DisplayCaption),

        new AdoAdvancedViewModel(
          Info,
          StringResources.AdvancedDataSourcesSettingsHeader,
          StringResources.AdvancedCaption,
          false,
          true,
          Owner),
      };
    }
  }
}
