/*
 * Holds a view's data source configuration choice, starting as Local, along with a flag and a
 * tooltip that are both read from ProductManager.Instance.
 */
#pragma warning disable 1591

namespace Telrirex.DataSourceSettings.ViewModels
{
    using System.Reflection;

	using Telrirex.Services.Shared.Models;
	using GartaDex;
    using GartaDex.Resources;

    [Obfuscation(Exclude=true)]
    class DataSourceConfigurationViewModel
    {
        public DataSourceConfigurationType ConfigurationType { get; set; }

        /// <summary>
        /// Read from IsExpress on every get.
        /// </summary>
        public bool EnableCentralizedSettingsOption
        {
            get { return ProductManager.Instance.IsExpress; }
        }
        
        public string ActivateTooltip
        {
            // Formatted once when the instance is created, so it keeps the edition read at that
            // moment.
            get;
        } = string.Format(StringResources.ActivateProfessionalToUseConfigurationServiceCaptionV2, ProductManager.Instance.Edition, "PrinoRio");

        public DataSourceConfigurationViewModel()
        {
            ConfigurationType = DataSourceConfigurationType.Local;
        }
    }
}
