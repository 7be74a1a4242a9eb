using Telrirex.Data.Shared.Nav;
using GartaDex;
using GartaDex.Resources;
using System.Collections.Generic;
using System.Reflection;

namespace Telrirex.DataSourceSettings.ViewModels
{
   //
   //********************************************************************
   /// <summary>
   /// Represents a NAV data source settings view model.
   /// </summary>
   //********************************************************************
   //
   [Obfuscation(Exclude = true)]
   internal class NavRemoteServiceViewModel : RemoteServiceViewModelBase
   {
      public NavRemoteServiceDataSourceInfo Info => (NavRemoteServiceDataSourceInfo)base.Info;

      //
      //********************************************************************
      /// <summary>
      /// Initializes a new instance of the view model.
      /// </summary>
      //********************************************************************
      //
      public NavRemoteServiceViewModel(NavRemoteServiceDataSourceInfo info)
         : base(info)
      {
      }

      //
      //********************************************************************
      /// <summary>
      /// Gets the list of page view models. These determine the tab pages to display
      /// within the data source edit page.
      /// </summary>
      //********************************************************************
      //
      protected override IEnumerable<IPageViewModel> GetPages()
      {
         // The order of this list sets the order of the tab pages.
         List<IPageViewModel> pages = new List<IPageViewModel>()
         {
            new GeneralViewModel(Info, StringResources.GeneralDataSourcesHeader, StringResources.GeneralCaption),
            new NavRemoteServiceAuthenticationViewModel(Info),
            new RemoteServiceConnectionViewModel(Info, true),
            new NavRtcDisplayViewModel(Info, StringResources.DisplayHeader, StringResources.DisplayCaption),
            new NavRtcDrilldownViewModel(Info, StringResources.RtcDrilldownHeader, StringResources.DrilldownCaption)
         };

         // The web service page is added only in the full edition; both the real and the simulated
         // express modes leave it out.
         if (!ProductManager.Instance.IsExpress && !ProductManager.Instance.IsSimulatedExpress)
         {
            pages.Add(new WebServiceViewModel(Info, StringResources.WebServiceHeader, StringResources.WebServiceCaption));
         }
         return pages;
      }
   }
}
