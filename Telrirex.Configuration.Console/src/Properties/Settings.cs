namespace Telrirex.Configuration.Console.Properties
{
    using System.Configuration;

    /// <summary>
    /// The console's user settings: where the configuration service runs and whether the console logs.
    /// </summary>
    internal sealed class Settings : ApplicationSettingsBase
    {
        private static readonly Settings defaultInstance = (Settings)Synchronized(new Settings());

        public static Settings Default
        {
            get { return defaultInstance; }
        }

        /// <summary>
        /// Host of the configuration service; empty means this machine.
        /// </summary>
        [UserScopedSetting]
        [DefaultSettingValue("")]
        public string ConfigurationServiceHost
        {
            get { return (string)this["ConfigurationServiceHost"]; }
            set { this["ConfigurationServiceHost"] = value; }
        }

        [UserScopedSetting]
        [DefaultSettingValue("7090")]
        public int DataSourceServicePort
        {
            get { return (int)this["DataSourceServicePort"]; }
            set { this["DataSourceServicePort"] = value; }
        }

        [UserScopedSetting]
        [DefaultSettingValue("False")]
        public bool IsConsoleLoggingEnabled
        {
            get { return (bool)this["IsConsoleLoggingEnabled"]; }
            set { this["IsConsoleLoggingEnabled"] = value; }
        }
    }
}
