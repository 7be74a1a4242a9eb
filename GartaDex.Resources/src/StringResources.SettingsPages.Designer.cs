namespace GartaDex.Resources {
    // The captions and headers of the settings window's pages.
    public partial class StringResources {
        
        public static string GeneralSettingsPageHeader {
            get {
                return ResourceManager.GetString("GeneralSettingsPageHeader", resourceCulture);
            }
        }
        
        public static string LicensingSettingsPageHeader {
            get {
                return ResourceManager.GetString("LicensingSettingsPageHeader", resourceCulture);
            }
        }
        
        public static string LicensingCaption {
            get {
                return ResourceManager.GetString("LicensingCaption", resourceCulture);
            }
        }
        
        public static string LoggingSettingsPageHeader {
            get {
                return ResourceManager.GetString("LoggingSettingsPageHeader", resourceCulture);
            }
        }
        
        public static string LoggingCaption {
            get {
                return ResourceManager.GetString("LoggingCaption", resourceCulture);
            }
        }
        
        public static string UpdatesSettingsPageHeader {
            get {
                return ResourceManager.GetString("UpdatesSettingsPageHeader", resourceCulture);
            }
        }
        
        public static string AISettingsPageHeader {
            get {
                return ResourceManager.GetString("AISettingsPageHeader", resourceCulture);
            }
        }
    }
}
