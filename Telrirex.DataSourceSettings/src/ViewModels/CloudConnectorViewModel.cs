/*
 * Builds a two-page settings view for a cloud connector source. GetPages creates a general page
 * and a connection page, and hands both the same typed Info, so edits on either page change one
 * object.
 */
using System.Collections.Generic;
using System.Reflection;
using GartaDex.Resources;
using Telrirex.Data.Shared.CloudConnector;

namespace Telrirex.DataSourceSettings.ViewModels
{
    /// <summary>
    /// The settings of a cloud connector source: general page and the connector's host and port.
    /// </summary>
    [Obfuscation(Exclude = true)]
    internal class CloudConnectorViewModel : DataSourceViewModel
    {
        /// <summary>
        /// The cast holds while base.Info is the object passed to the constructor, which only takes
        /// CloudConnectorDataSourceInfo.
        /// </summary>
        public new CloudConnectorDataSourceInfo Info => (CloudConnectorDataSourceInfo)base.Info;

        public CloudConnectorViewModel(CloudConnectorDataSourceInfo info)
            : base(info)
        {
        }

        protected override IEnumerable<IPageViewModel> GetPages()
        {
            return new List<IPageViewModel>
            {
                new GeneralViewModel(Info, StringResources.GeneralDataSourcesHeader, StringResources.GeneralCaption),
                new CloudConnectorConnectionViewModel(Info, StringResources.ConnectionHeader, StringResources.ConnectionCaption)
            };
        }
    }
}
