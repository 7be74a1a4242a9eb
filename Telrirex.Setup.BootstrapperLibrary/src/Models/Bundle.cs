using System;
using System.Collections.Generic;
using System.Reflection;
using Microsoft.Tools.WindowsInstallerXml.Bootstrapper;

namespace Telrirex.Setup.BootstrapperLibrary.Models
{
    /// <summary>
    /// The bundle being run: its tag, version and packages, and the delegate that plans and
    /// applies a launch action.
    /// </summary>
    [Obfuscation(Exclude = true)]
    internal class Bundle
    {
        public string Tag { get; }

        public Version Version { get; }

        public List<Package> Packages { get; } = new List<Package>();

        public Action<LaunchAction> LaunchDelegate { get; }

        public Bundle(string tag, Version version, Action<LaunchAction> launchDelegate)
        {
            Tag = tag;
            Version = version;
            LaunchDelegate = launchDelegate;
        }
    }
}
