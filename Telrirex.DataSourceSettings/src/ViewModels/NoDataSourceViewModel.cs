using Telrirex.Data.Shared;
using System.Collections.Generic;
using System.Reflection;

namespace Telrirex.DataSourceSettings.ViewModels
{
   [Obfuscation(Exclude = true)]
   internal class NoDataSourceViewModel : DataSourceViewModel
   {
      //
      //********************************************************************
      /// <summary>
      /// Initializes a new instance of the view model.
      /// </summary>
      /// <param name="info">The info, the view model works on.</param>
      //********************************************************************
      //
      //
      //********************************************************************
      public NoDataSourceViewModel(NoDataSourceInfo info)
      //********************************************************************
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
         // A source without data gets a single message page and no settings pages.
         return new List<IPageViewModel>()
         {
            new NoDataSourceMessageViewModel()
         };
      }
   }
}
