namespace GartaDex.Resources {
    /// <summary>
    ///   A strongly-typed resource class, for looking up localized strings, etc.
    /// </summary>
    public partial class StringResources {
        
        public static string LineosSyncingMessage {
            get {
                return ResourceManager.GetString("LineosSyncingMessage", resourceCulture);
            }
        }
        
        public static string LineosSyncCompletedMessage {
            get {
                return ResourceManager.GetString("LineosSyncCompletedMessage", resourceCulture);
            }
        }
        
        public static string LineosSyncFailedMessage {
            get {
                return ResourceManager.GetString("LineosSyncFailedMessage", resourceCulture);
            }
        }
    }
}
