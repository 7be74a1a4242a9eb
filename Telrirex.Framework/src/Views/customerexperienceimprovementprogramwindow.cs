/*
 * A settings dialog asks the user whether to join the customer experience improvement program,
 * with Yes or No pre-selected from the constructor argument. Clicking OK stores the choice in a
 * property, writes it to the shared settings instance and saves it. If a configuration service is
 * configured and a service client provider was supplied, the choice is also sent to the system
 * service with the settings' user id. The window then closes, and callers read the outcome from
 * CustomerExperienceImprovementProgramEnabled.
 */
namespace Telrirex.Framework.Views
{
    using System.Diagnostics;
    using System.Diagnostics.CodeAnalysis;
    using System.Windows;
    using System.Windows.Controls;
    using System.Windows.Navigation;

    using TalbeTia;
    using TalbeTia.UI.Windows;
    using Telrirex.Services.Client;
    using Telrirex.Services.Client.Clients;
    using Telrirex.Services.Client.ServiceClientProviders;
    using Telrirex.Services.Shared.Models;
    using GartaDex;
    using GartaDex.Resources;

    [SuppressMessage(
        "Microsoft.Maintainability",
        "CA1506:AvoidExcessiveClassCoupling",
        Justification = "This is generated code from the Visual Studio designer.")]
    internal partial class CustomerExperienceImprovementProgramWindow : TelrirexWindow
    {
        /// <summary>
        /// Only OKButton_Click sets this, so it stays false if the window is closed any other way.
        /// </summary>
        public bool CustomerExperienceImprovementProgramEnabled { get; private set; }

        /// <summary>
        /// This may be null, in which case OKButton_Click skips the remote update.
        /// </summary>
        private IServiceClientProvider ServiceClientProvider { get; }

        public CustomerExperienceImprovementProgramWindow(
            bool customerExperienceImprovementProgramEnabled,
            IServiceClientProvider serviceClientProvider = null)
        {
            this.InitializeComponent();

            // The resource string is formatted with the program name as its only argument.
            this.DescriptionTextBlock.Text = string.Format(
                StringResources.CustomerExperienceImprovementProgramMessageV2,
                "Northwind Insights");

            this.Title = ProductManager.Instance.Edition;

            // The two buttons get opposite values, so exactly one starts checked.
            this.YesRadioButton.IsChecked = customerExperienceImprovementProgramEnabled;
            this.NoRadioButton.IsChecked = !customerExperienceImprovementProgramEnabled;

            this.ServiceClientProvider = serviceClientProvider;
        }

        [SuppressMessage(
            "Microsoft.Usage",
            "CA1806:DoNotIgnoreMethodResults",
            MessageId = "Telrirex.Services.Client.Clients.SystemServiceClient.SetCeipInfo(Telrirex.Services.Shared.Models.CeipInfo)",
            Justification = "The method result is not required.",
            Scope = "member",
            Target = "Telrirex.Framework.Views.CustomerExperienceImprovementProgramWindow.#OKButton_Click(System.Object,System.Windows.RoutedEventArgs)")]
        private void OKButton_Click(object sender, RoutedEventArgs e)
        {
            this.CustomerExperienceImprovementProgramEnabled = this.YesRadioButton.IsChecked.Value;
            TelrirexSettings.Instance.CEIPAgreementHasBeenShown = true;
            TelrirexSettings.Instance.SendUsageStatistics = this.CustomerExperienceImprovementProgramEnabled;
            // Local settings are set and saved before any remote call is attempted.
            TelrirexSettings.Instance.Save(this.CustomerExperienceImprovementProgramEnabled);

            if (TelrirexSettings.Instance.ConfigurationServiceIsConfigured() && this.ServiceClientProvider != null)
            {
                // The client is created for this one call and disposed right after, and the call's
                // result is ignored.
                using (SystemServiceClient systemServiceClient = this.ServiceClientProvider.GetSystemServiceClient())
                {
                    systemServiceClient.SetCeipInfo(
                        new CeipInfo(TelrirexSettings.Instance.CEIPUserId, this.CustomerExperienceImprovementProgramEnabled));
                }
            }

            this.Close();
        }

        private void Hyperlink_RequestNavigate(object sender, RequestNavigateEventArgs e)
        {
            // Starts a process for the clicked link's absolute URI.
            Process.Start(new ProcessStartInfo(e.Uri.AbsoluteUri));
        }
    }
}
