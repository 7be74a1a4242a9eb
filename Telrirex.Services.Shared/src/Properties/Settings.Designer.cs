namespace Telrirex.Services.Shared.Properties {
    
    
    /// <summary>
    /// Application settings of the shared service library. ActivationServerUri holds the encrypted
    /// address of the activation server; it has no default here and comes from the .config file.
    /// </summary>
    [global::System.Runtime.CompilerServices.CompilerGeneratedAttribute()]
    internal sealed partial class Settings : global::System.Configuration.ApplicationSettingsBase {
        
        private static Settings defaultInstance = ((Settings)(global::System.Configuration.ApplicationSettingsBase.Synchronized(new Settings())));
        
        public static Settings Default {
            get {
                return defaultInstance;
            }
        }
        
        [global::System.Configuration.ApplicationScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("")]
        public string ActivationServerUri {
            get {
                return ((string)(this["ActivationServerUri"]));
            }
        }
    }
}
