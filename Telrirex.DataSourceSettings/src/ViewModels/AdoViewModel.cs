using Telrirex.Data;
using Telrirex.Data.Shared;
using Telrirex.Data.Shared.Ado;
using GartaDex.Resources;
using System.Collections.Generic;
using System.Reflection;
using System.Windows;

namespace Telrirex.DataSourceSettings.ViewModels
{
   [Obfuscation(Exclude = true)]
   internal class AdoViewModel : DataSourceViewModel
   {
      public AdoDataSourceInfo Info => (AdoDataSourceInfo)base.Info;

      //
      //********************************************************************
      /// <summary>
      /// Initializes a new instance of the view model.
      /// </summary>
      /// <param name="info">The info, the view model works on.</param>
      //********************************************************************
      //
      public AdoViewModel(AdoDataSourceInfo info, Window owner)
         : base(info)
      {
         // The owner window is passed to the advanced page, which is the last page created in
         // GetPages.
         Owner = owner;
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
         return new List<IPageViewModel>()
         {
            new GeneralViewModel(Info, StringResources.GeneralDataSourcesHeader, StringResources.GeneralCaption),
            new AdoConnectionViewModel(Info, StringResources.ConnectionHeader, StringResources.ConnectionCaption),
            new AdoDisplayViewModel(Info, StringResources.DisplayHeader, StringResources.DisplayCaption),
            new AdoAdvancedViewModel(
               Info, StringResources.AdvancedDataSourcesSettingsHeader, StringResources.AdvancedCaption,
               true, false, Owner)
         };
      }

      private Window Owner { get; set; }
   }
}
