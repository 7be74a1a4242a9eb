/*
 * Backs the general settings page for a NAV data source: client path, language module folder,
 * language and drilldown mode. Each setting wrapper is created on first read from Info and writes
 * changes straight back into it. Through IDataErrorInfo it checks that the selected language's
 * .flm module file exists in the module folder. Changing the client path or the language raises a
 * LanguageModuleFolder change, so bound views run that check again.
 */
using System.Collections.Generic;
using System.Reflection;
using System;
using System.IO;
using System.Linq;
using System.Collections.ObjectModel;
using System.ComponentModel;
using Telrirex.Data.Shared.Nav;
using GartaDex;
using TalbeTia.UI.ViewModels;
using GartaDex.Resources;
using IoFile = System.IO.File;

namespace Telrirex.DataSourceSettings.ViewModels
{
    [Obfuscation(Exclude = true)]
    class NavGeneralViewModel : PageViewModel, IDataErrorInfo
    {
        #region Fields

        private ObservableCollection<NavLanguageViewModel> myLanguages;
        private SettingViewModel<String> myClientPath;
        private SettingViewModel<String> myLanguageModuleFolder;
        private NavLanguageViewModel myLanguage;
        private SettingViewModel<Boolean> myUseGridDrilldown;

        #endregion

        #region Properties

        #region Required for CBP UI

        /// <summary>
        /// Name and TypeString are read-only pass-throughs of the data source's name and type.
        /// </summary>
        public String Name => Info.Name;

        public String TypeString => Type.ToString();

        #endregion

        public SettingViewModel<String> ClientPath
        {
            get
            {
                if ( myClientPath == null )
                {
                    myClientPath = new SettingViewModel<string>
                    {
                        Value = Info.ClientPath,
                        IsShared = Info.ClientPath.Scope == SettingScope.Shared
                    };

                    myClientPath.ValueChanging += ( sender, e ) =>
                    {
                        // Non-empty paths are converted to UNC before storing. e.Value is then
                        // reloaded from Info.ClientPath, so the view shows what the setting
                        // actually holds after the write.
                        if ( !String.IsNullOrEmpty( e.Value ) )
                            e.Value = FileUtility.ConvertToUNC( e.Value );

                        Info.ClientPath.Value = e.Value;
                        e.Value = Info.ClientPath;

                        // Notifies LanguageModuleFolder so bound views query it and its validation
                        // again after the client changes.
                        OnPropertyChanged( "LanguageModuleFolder" );
                    };
                }

                return myClientPath;
            }
        }

        public SettingViewModel<String> LanguageModuleFolder
        {
            get
            {
                if ( myLanguageModuleFolder == null )
                {
                    myLanguageModuleFolder = new SettingViewModel<string>
                    {
                        Value = Info.LanguageModuleDirectory,
                        IsShared = Info.LanguageModuleDirectory.Scope == SettingScope.Shared
                    };

                    myLanguageModuleFolder.ValueChanging += ( sender, e ) =>
                    {
                        Info.LanguageModuleDirectory.Value = e.Value;
                    };
                }

                return myLanguageModuleFolder;
            }
        }

        public NavLanguageViewModel Language
        {
            // Before any language is set, the getter returns a placeholder that has IsShared but
            // no Value.
            get => myLanguage ??
                   (myLanguage = new NavLanguageViewModel { IsShared = Info.LCID.Scope == SettingScope.Shared });
            set
            {
                // Equality is by the wrapped NavLanguageInfo, so selecting an equal language does
                // nothing. Otherwise the LCID goes into Info, and LanguageModuleFolder is notified
                // because the expected module file depends on the language.
                if ( myLanguage == null || !myLanguage.Equals( value ) )
                {
                    myLanguage = value;
                    Info.LCID.Value = value.Value.LCID;
                    OnPropertyChanged( "Language" );
                    OnPropertyChanged( "LanguageModuleFolder" );
                }
            }
        }

        public ObservableCollection<NavLanguageViewModel> Languages
        {
            get => myLanguages;
            set
            {
                if (myLanguages != value)
                {
                    myLanguages = value;
                    OnPropertyChanged("Languages");
                }
            }
        }

        public SettingViewModel<Boolean> UseGridDrilldown
        {
            get
            {
                if (myUseGridDrilldown == null)
                {
                    myUseGridDrilldown = new SettingViewModel<Boolean>
                    {
                        Value = Info.DrilldownType == NavDrilldownType.Grid,
                        IsShared = Info.DrilldownType.Scope == SettingScope.Shared
                    };

                    // True maps to Grid and false to ClassicClient. On read, any drilldown type
                    // other than Grid shows as false.
                    myUseGridDrilldown.ValueChanging += (sender, e) => Info.DrilldownType.Value = e.Value
                        ? NavDrilldownType.Grid
                        : NavDrilldownType.ClassicClient;
                }

                return myUseGridDrilldown;
            }
        }

        public Boolean UseNavDrilldown
        {
            get => !UseGridDrilldown.Value;
            set
            {
                // UseNavDrilldown is the inverse of UseGridDrilldown, so equal values mean a real
                // change. With grid on, setting UseNavDrilldown to true turns grid off and
                // notifies; setting it to false does nothing.
                if (UseGridDrilldown.Value == value)
                {
                    UseGridDrilldown.Value = !value;
                    OnPropertyChanged("UseNavDrilldown");
                }
            }
        }

        /// <summary>
        /// True for a real Express product or a simulated one.
        /// </summary>
        public Boolean IsExpress => ProductManager.Instance.IsExpress || ProductManager.Instance.IsSimulatedExpress;

        private NavCFrontDataSourceInfo Info { get; set; }

        private EnumViewModel<DataSourceType> Type { get; set; }

        #endregion Properties

        #region Ctors

        public NavGeneralViewModel(NavCFrontDataSourceInfo info, IEnumerable<NavLanguageInfo> languages,
            NavLanguageInfo currentLanguage, String header, String caption) : base(header, caption)
        {
            this.Info = info;
            Type = new EnumViewModel<DataSourceType>(Info.Type);
            // Each language entry takes its IsShared from the LCID setting's scope.
            var languageViewModels = languages.Select(language => new NavLanguageViewModel
            {
                Value = language,
                IsShared = Info.LCID.Scope == SettingScope.Shared
            });
            Languages = new ObservableCollection<NavLanguageViewModel>(languageViewModels);
            // This goes through the Language setter, which also writes currentLanguage's LCID into
            // Info. myLanguage is still null here, so the setter always runs.
            Language = new NavLanguageViewModel
            {
                Value = currentLanguage,
                IsShared = Info.LCID.Scope == SettingScope.Shared
            };
        }

        #endregion

        #region IDataErrorInfo Members

        /// <summary>
        /// Holds whatever is assigned; per-field messages come from the indexer.
        /// </summary>
        public String Error { get; set; }

        public String this[string columnName]
        {
            get
            {
                // Only LanguageModuleFolder is validated; every other column returns null, meaning
                // no error.
                if (columnName == "LanguageModuleFolder")
                {
                    NavLanguageInfo languageInfo = NavLanguages.GetLanguage(Info.LCID);

                    // No Language Module so do not validate
                    if (languageInfo.LCID == 0)
                        return null;

                    String languageModuleFolder = Info.LanguageModuleDirectory;

                    // An empty folder falls back to a subfolder of the client directory named by
                    // the language code, and the file name is the code with .flm. For example,
                    // code ABC, no folder and client directory X:\Client give
                    // X:\Client\ABC\ABC.flm.
                    if ( String.IsNullOrEmpty( languageModuleFolder ) )
                        languageModuleFolder = Path.Combine( Info.ClientDirectory, languageInfo.Code );
                    
                    String strLanguageCode = Path.ChangeExtension( languageInfo.Code, ".flm" );
                    String languageModulePath = Path.Combine( languageModuleFolder, strLanguageCode );
                    // A missing file yields the load-failure message as the field's error.
                    if ( !IoFile.Exists( languageModulePath ) )
                        return StringResources.LoadLanguageModuleFailedMessage;
                }

                return null;
            }
        }

        #endregion
    }
}
