/*
 * Per-user sort and column-visibility settings. Each one is read and written through the base
 * class indexer under a key equal to its property name. Settings.Default hands out one shared
 * instance, wrapped by ApplicationSettingsBase.Synchronized so that access through it is
 * synchronized.
 */
namespace Telrirex.Scheduler.Properties {
    
    
    [global::System.Runtime.CompilerServices.CompilerGeneratedAttribute()]
    [global::System.CodeDom.Compiler.GeneratedCodeAttribute("Microsoft.VisualStudio.Editors.SettingsDesigner.SettingsSingleFileGenerator", "16.10.0.0")]
    public sealed class Settings : global::System.Configuration.ApplicationSettingsBase {
        
        /// <summary>
        /// Created once when the type is first used. Changes are written to user storage only when
        /// Save is called on it.
        /// </summary>
        private static Settings defaultInstance = ((Settings)(global::System.Configuration.ApplicationSettingsBase.Synchronized(new Settings())));
        
        public static Settings Default {
            get {
                return defaultInstance;
            }
        }
        
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("")]
        public string SortColumn {
            get {
                return ((string)(this["SortColumn"]));
            }
            set {
                this["SortColumn"] = value;
            }
        }
        
        /// <summary>
        /// The value is unboxed with a direct cast, so the stored object must be an int, as the
        /// default 0 is.
        /// </summary>
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("0")]
        public int SortType {
            get {
                return ((int)(this["SortType"]));
            }
            set {
                this["SortType"] = value;
            }
        }
        
        /// <summary>
        /// The default of 31 applies until a user value is saved. It is stored as a long and
        /// unboxed the same way.
        /// </summary>
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("31")]
        public long ColumnVisibilityFlag {
            get {
                return ((long)(this["ColumnVisibilityFlag"]));
            }
            set {
                this["ColumnVisibilityFlag"] = value;
            }
        }
    }
}
