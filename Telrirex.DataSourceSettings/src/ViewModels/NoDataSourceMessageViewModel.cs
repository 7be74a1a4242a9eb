/*
 * Page shown when no data sources are defined, using the no-data-sources message as its header and
 * the general caption.
 */
using System.Reflection;
using GartaDex.Resources;

namespace Telrirex.DataSourceSettings.ViewModels
{
    [Obfuscation(Exclude = true)]
    internal class NoDataSourceMessageViewModel : PageViewModel
    {
        #region Constructor

        public NoDataSourceMessageViewModel()
			: base(StringResources.NoDataSourcesAreDefinedMessage, StringResources.GeneralCaption)
		{}

        #endregion
    }
}
