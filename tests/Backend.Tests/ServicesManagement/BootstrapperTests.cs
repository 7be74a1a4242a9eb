/*
 * Drives the setup wizard's view models over a fake Burn engine whose string variables live in a
 * dictionary. Pages share a ServiceTier and the engine's StringVariables. Setting a page property
 * writes the matching variable at once, and a later page built over a new tier reads the saved
 * variables back. Other tests cover clearing the network port, the checked state of component
 * groups, and the 2.2-to-2.3 pie chart options transform.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Runtime.InteropServices;
using System.Text;
using Microsoft.Tools.WindowsInstallerXml.Bootstrapper;
using Telrirex.Services.Shared.Models;
using Telrirex.Setup.BootstrapperLibrary.DashboardSchemaUpdates._2_2_to_2_3;
using Telrirex.Setup.BootstrapperLibrary.Models;
using Telrirex.Setup.BootstrapperLibrary.ViewModels;
using Xunit;

namespace Backend.Tests.ServicesManagement
{
    /// <summary>
    /// The wizard pages keep the service settings in the Burn engine's variables, which the
    /// service package writes to ServiceSettings.config. No Burn engine here: the engine's
    /// variable calls are answered from a dictionary, the rest is not used.
    /// </summary>
    public class BootstrapperTests
    {
        /// <summary>
        /// Only the two string-variable calls are implemented; every other engine call throws
        /// NotSupportedException, so any unexpected use fails the test.
        /// </summary>
        private sealed class VariableEngine : IBootstrapperEngine
        {
            /// <summary>
            /// unchecked keeps these HRESULT bit patterns, which are above int.MaxValue, as
            /// negative ints.
            /// </summary>
            private const int NotFound = unchecked((int)0x80070490), MoreData = unchecked((int)0x800700EA);

            public Dictionary<string, string> Variables { get; } = new Dictionary<string, string>();

            /// <summary>
            /// Answers the engine's two-call protocol. A null buffer or one with no room for the
            /// terminator gets MoreData and the needed size. For "8091", pcchValue 4 is set to 5
            /// and MoreData is returned. With 5, "8091\0" is copied, pcchValue becomes 4 and 0 is
            /// returned.
            /// </summary>
            public int GetVariableString(string wzVariable, IntPtr wzValue, ref int pcchValue)
            {
                if (!Variables.TryGetValue(wzVariable, out var value))
                    return NotFound;
                // The <= test makes sure there is room for the trailing null character as well as
                // the text.
                if (wzValue == IntPtr.Zero || pcchValue <= value.Length)
                {
                    pcchValue = value.Length + 1;
                    return MoreData;
                }
                // Marshal.Copy writes the chars as UTF-16 into the caller's buffer, terminator
                // included.
                Marshal.Copy((value + "\0").ToCharArray(), 0, wzValue, value.Length + 1);
                pcchValue = value.Length;
                return 0;
            }

            /// <summary>
            /// The incoming pointer is read as a null-terminated UTF-16 string and stored under the
            /// variable's name, replacing any earlier value.
            /// </summary>
            public void SetVariableString(string wzVariable, IntPtr wzValue) => Variables[wzVariable] = Marshal.PtrToStringUni(wzValue);

            public void GetPackageCount(out int pcPackages) => throw new NotSupportedException();
            public int GetVariableNumeric(string wzVariable, out long pllValue) => throw new NotSupportedException();
            public int GetVariableVersion(string wzVariable, out long pqwValue) => throw new NotSupportedException();
            public int FormatString(string wzIn, StringBuilder wzOut, ref int pcchOut) => throw new NotSupportedException();
            public int EscapeString(string wzIn, StringBuilder wzOut, ref int pcchOut) => throw new NotSupportedException();
            public void EvaluateCondition(string wzCondition, out bool pf) => throw new NotSupportedException();
            public void Log(Microsoft.Tools.WindowsInstallerXml.Bootstrapper.LogLevel level, string wzMessage) => throw new NotSupportedException();
            public void SendEmbeddedError(int dwErrorCode, string wzMessage, int dwUIHint, out int pnResult) => throw new NotSupportedException();
            public void SendEmbeddedProgress(int dwProgressPercentage, int dwOverallProgressPercentage, out int pnResult) => throw new NotSupportedException();
            public void SetUpdate(string wzLocalSource, string wzDownloadSource, long qwValue, UpdateHashType hashType, byte[] rgbHash, int cbHash) => throw new NotSupportedException();
            public void SetLocalSource(string wzPackageOrContainerId, string wzPayloadId, string wzPath) => throw new NotSupportedException();
            public void SetDownloadSource(string wzPackageOrContainerId, string wzPayloadId, string wzUrl, string wzUser, string wzPassword) => throw new NotSupportedException();
            public void SetVariableNumeric(string wzVariable, long llValue) => throw new NotSupportedException();
            public void SetVariableVersion(string wzVariable, long qwValue) => throw new NotSupportedException();
            public void CloseSplashScreen() => throw new NotSupportedException();
            public void Detect(IntPtr hwndParent) => throw new NotSupportedException();
            public void Plan(LaunchAction action) => throw new NotSupportedException();
            public int Elevate(IntPtr hwndParent) => throw new NotSupportedException();
            public void Apply(IntPtr hwndParent) => throw new NotSupportedException();
            public void Quit(int dwExitCode) => throw new NotSupportedException();
            public void LaunchApprovedExe(IntPtr hwndParent, string wzApprovedExeForElevationId, string wzArguments, int dwWaitForInputIdleTimeout) => throw new NotSupportedException();
        }

        /// <summary>
        /// Engine's constructor is not public, so it is called by reflection with the fake engine
        /// as its single argument.
        /// </summary>
        private static Engine EngineOver(VariableEngine variables) =>
            (Engine)Activator.CreateInstance(typeof(Engine), BindingFlags.Instance | BindingFlags.NonPublic, null, new object[] { variables }, null);

        [Fact]
        public void Service_pages_write_the_service_settings_and_a_later_run_reads_them_back()
        {
            var variables = new VariableEngine();
            var engine = EngineOver(variables);
            var tier = new ServiceTier();

            var service = new ServiceConfigurationViewModel("Service", tier, engine.StringVariables);
            // The default account is the machine's NETWORK SERVICE, which needs no password;
            // assigning a domain account below turns the password on.
            Assert.EndsWith(@"\NETWORK SERVICE", service.RunAsAccount);
            Assert.False(service.PasswordEnabled);
            service.RunAsAccount = @"CORP\svc-jet";
            // Setting each property writes the matching Burn variable at once, so the dictionary
            // can be checked without any save step.
            var network = new NetworkConnectionConfigurationViewModel("Network", tier, engine.StringVariables) { ServiceTierHost = "tier.corp.local", ServiceTierPort = 8091 };
            var database = new DatabaseConfigurationViewModel("Database", tier, engine.StringVariables) { DatabaseServer = "LocalHost", DatabaseName = "Jet", UseDatabaseAuthentication = true, DatabaseUser = "jet" };

            Assert.Equal(@"CORP\svc-jet", variables.Variables["RunAsAccount"]);
            Assert.True(service.PasswordEnabled);
            // The test never sets this variable; the value "False" comes from the pages
            // themselves.
            Assert.Equal("False", variables.Variables["AllowSelfSignedJetHubSSLCertificates"]);
            Assert.Equal("tier.corp.local", variables.Variables["ServiceTierHost"]);
            Assert.Equal("8091", variables.Variables["ServiceTierPort"]);
            // The server entered as "LocalHost" is stored as "(local)".
            Assert.Equal("(local)", variables.Variables["DatabaseServer"]);
            // UseDatabaseAuthentication = true is stored as the security mode "SqlAuth".
            Assert.Equal("SqlAuth", variables.Variables["DatabaseSecurity"]);
            Assert.Equal("jet", variables.Variables["DatabaseUsername"]);

            // A new run starts with an empty service tier: the saved variables win over the defaults.
            var again = new NetworkConnectionConfigurationViewModel("Network", new ServiceTier(), engine.StringVariables);
            Assert.Equal(8091, again.ServiceTierPort);
            Assert.Equal(@"CORP\svc-jet", new ServiceConfigurationViewModel("Service", new ServiceTier(), engine.StringVariables).RunAsAccount);
        }

        [Fact]
        public void A_cleared_port_lets_the_network_page_go_on_when_host_and_port_are_optional()
        {
            // A port is set first and then cleared, so the test covers a value being removed, not
            // one that was never entered.
            var network = new NetworkConnectionConfigurationViewModel("Network", new ServiceTier(), EngineOver(new VariableEngine()).StringVariables) { ServiceTierPort = 8091 };
            network.ServiceTierPort = null;

            Assert.True(network.IsNextEnabled);
        }

        [Fact]
        public void A_component_group_starts_checked_only_when_every_part_in_it_is_installed()
        {
            var present = new[] { "JetExcelAddIn", "JetAdministrationConsole", "JetDashboardBuilder", "PrinoRio" };
            // Five components, each with one package: four are marked Present and JetWebPortal is
            // Absent.
            var components = present.Concat(new[] { "JetWebPortal" }).Select(name =>
                new Component(name, name, new[] { new Package(name) { State = present.Contains(name) ? PackageState.Present : PackageState.Absent } }, null));

            var page = new ComponentSelectionViewModel("Components", components);

            // The page forms two groups: the first is expected fully checked, the second
            // indeterminate (null) rather than unchecked.
            Assert.Equal(new bool?[] { true, null }, page.AvailableComponentItems.Select(g => g.IsChecked));
        }

        [Fact]
        public void Upgrading_a_pie_chart_keeps_the_reverse_sign_of_its_value_member()
        {
            var options = new PieChartOptions();
            options.ReverseSigns.Add(new MemberOption<bool> { Name = "Amount", Value = true });
            // The chart has a single value member "Amount", with its reverse-sign option set to
            // true, and a category member "Customer".
            var chart = new ChartBase(ChartType.PieChart) { DataVisualOptions = options };
            chart.ValueAxisMembers.Add("Amount");
            chart.CategoryAxisMembers.Add("Customer");

            new PieChartOptionsTransform().Transform(chart);

            // After the transform exactly one reverse-sign entry must remain, still for "Amount"
            // and still true.
            var reverseSign = Assert.Single(options.ReverseSigns);
            Assert.Equal("Amount", reverseSign.Name);
            Assert.True(reverseSign.Value);
        }
    }
}
