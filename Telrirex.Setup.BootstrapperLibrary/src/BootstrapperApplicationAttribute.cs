using Microsoft.Tools.WindowsInstallerXml.Bootstrapper;
using Telrirex.Setup.BootstrapperLibrary;

// The Burn engine's managed host looks up the bootstrapper application class through this attribute.
[assembly: BootstrapperApplication(typeof(TelrirexBootstrapperApplication))]
