namespace Telrirex.DashboardBuilder.Properties
{
    using System.Configuration;

    /// <summary>
    /// The dashboard builder's user settings: the language of its pages; empty until the first run
    /// fixes it to "en".
    /// </summary>
    internal sealed class Settings : ApplicationSettingsBase
    {
        private static readonly Settings defaultInstance = (Settings)Synchronized(new Settings());

        public static Settings Default
        {
            get { return defaultInstance; }
        }

        [UserScopedSetting]
        [DefaultSettingValue("")]
        public string Language
        {
            get { return (string)this["Language"]; }
            set { this["Language"] = value; }
        }
    }
}
