/*
 * Holds the choice of automatic IIS configuration for the web components page, loading it from an
 * engine variable or defaulting it to true and writing it back. Building the page also writes a
 * fixed "OnlineStorage" value.
 */
using Microsoft.Tools.WindowsInstallerXml.Bootstrapper;

using System;
using System.Reflection;

using Telrirex.Setup.BootstrapperLibrary.Resources;

namespace Telrirex.Setup.BootstrapperLibrary.ViewModels
{
    [Obfuscation(Exclude = true)]
    internal class WebComponentsViewModel : ConfigurationPageViewModelBase
    {
        #region Variables

        /// <summary>
        /// Null means not yet loaded from the engine.
        /// </summary>
        bool? myAutomaticIisConfiguration;

        #endregion

        #region Properties
        public bool? AutomaticIisConfiguration
        {
            get
            {
                if (!myAutomaticIisConfiguration.HasValue)
                {
                    // When the variable is missing, the default goes through the setter, so "True"
                    // is written to the variable and announced.
                    if (this.TryReadVariable("AutomaticIisConfiguration", out bool value))
                        myAutomaticIisConfiguration = value;
                    else
                       AutomaticIisConfiguration = true;
                }
                return myAutomaticIisConfiguration;
            }
            set
            {
                if (myAutomaticIisConfiguration != value)
                {
                    myAutomaticIisConfiguration = value;
                    // A null value is stored as an empty string; true and false are stored as
                    // "True" and "False".
                    WriteVariable("AutomaticIisConfiguration", value.HasValue ? Convert.ToString(value.Value) : String.Empty);
                    OnPropertyChanged("AutomaticIisConfiguration");
                }
            }
        }

        public override int PageOrder => 25;

        public string ManualIisConfigurationMessage { get; } = String.Format(BootstrapperResources.ManualIisConfigurationMessageV2, "Telrirex Hub");

        #endregion

        #region Constructor

        public WebComponentsViewModel(string title, Engine.Variables<string> engineVariables)  : base(title, engineVariables)
        {
            // Written every time the page is constructed.
            WriteVariable("OnlineStorage", "OneDriveForBusiness");
            IsRequiredFieldsTagVisible = false;
        }

        #endregion

        /// <summary>
        /// The page has no required fields, so Next is always enabled.
        /// </summary>
        public override bool IsNextEnabled => true;
    }
}
