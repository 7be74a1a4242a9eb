using System;
using System.IO;
using GartaDex;
using Telrirex;
using Telrirex.Excel;
using Telrirex.Framework;
using Telrirex.Licensing.Shared;
using Xunit;

namespace Backend.Tests.AddIn
{
    /// <summary>
    /// The add-in's ribbon as Excel sees it: the XML the ribbon loads and the state its callbacks
    /// answer, which follows the licence. The licence check is the real one; the activation server
    /// is out of reach here, so without a token nothing is licensed. (JetAddIn.Init itself needs
    /// WPF, which Mono lacks: JetTools holds its windows in fields.)
    /// </summary>
    [Collection("ActivationTokenManager")]
    public class AddInHostTests
    {
        private class Ribbon : IRibbonUI
        {
            public void Invalidate() { }
            public void InvalidateControl(string id) { }
        }

        [Fact]
        public void Without_a_licence_the_ribbon_offers_settings_and_activation_but_no_design()
        {
            using (var xml = new StreamReader(typeof(ExcelDnaRibbon).Assembly.GetManifestResourceStream("Jet.AddinXml.xml")))
            {
                Assert.Contains("onAction=\"ButtonClick\"", xml.ReadToEnd());
            }

            File.Delete(Path.Combine(EnvironmentUtility.ApplicationDataPath, "Activation.token"));
            File.Delete(Path.Combine(EnvironmentUtility.LocalApplicationDataPath, "Activation.token"));
            ActivationTokenManager.Instance.Initialize(new BelroTiaProfessionalProduct(Environment.UserName));
            LicenseManager.Instance.Reset();
            // The user type JetAddIn gives the ribbon: no design and no view rights.
            var userType = !LicenseManager.Instance.AllowDesign ? LicenseManager.Instance.AllowView ? UserTypes.Viewer : UserTypes.Invalid : UserTypes.Designer;
            // JetAddIn answers the ribbon's data source question through the mediator.
            Mediator.Instance.RegisterFunction(MediatorNotifications.GetDefaultDataSourceType, () => DataSourceType.Odbc);
            try
            {
                var ribbon = new JetRibbon(new RibbonUI(new Ribbon()));

                Assert.Equal(UserTypes.Invalid, userType);
                Assert.False(ribbon.GetControlEnabled("Design", userType));
                Assert.False(ribbon.GetControlEnabled("ReportWizard", userType));
                Assert.False(ribbon.GetControlEnabled("Snippets", userType));
                Assert.True(ribbon.GetControlEnabled("LicenseActivation", userType));
                Assert.True(ribbon.GetControlEnabled("ApplicationSettings", userType));
            }
            finally
            {
                Mediator.Instance.Clear();
            }
        }
    }
}
