/*
 * Offers a list of languages and writes the LCID of the chosen one into Info.LCID. The constructor
 * fills Languages from NavCFrontViewModel.LoadLanguages and then assigns Language.Value. That
 * assignment raises ValueChanging, so the selected LCID is stored in Info right away.
 */
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Reflection;
using Telrirex.Data.Shared.Nav;
using GartaDex;
using GartaDex.Resources;
using ICollectionExtensions = GartaDex.ICollectionExtensions;

namespace Telrirex.DataSourceSettings.ViewModels
{
    [Obfuscation(Exclude = true)]
    internal class NavRtcDisplayViewModel : NavDisplayViewModel
    {
        public SettingViewModel<NavLanguageInfo> Language
        {
            get
            {
                // The setting is created on first access without an initial value. The constructor
                // sets the value only after Languages has been filled.
                if (myLanguage == null)
                {
                    myLanguage = new SettingViewModel<NavLanguageInfo> { IsShared = Info.LCID.Scope == SettingScope.Jcm };
                    // Only the LCID of the chosen language reaches Info, not the NavLanguageInfo
                    // object itself.
                    myLanguage.ValueChanging += (sender, e) => Info.LCID.Value = e.Value.LCID;
                }
                return myLanguage;
            }
        }

        public ObservableCollection<NavLanguageInfo> Languages => myLanguages ?? (myLanguages = new ObservableCollection<NavLanguageInfo>());

        public NavRtcDisplayViewModel(NavDataSourceInfoBase info, string header, string caption) : base(info, header, caption)
        {
            NavLanguageInfo selectedLanguage;
            var languages = NavCFrontViewModel.LoadLanguages(out selectedLanguage, Info.LCID);
            Languages.AddRange(languages);
            Language.Value = selectedLanguage;
        }


        private SettingViewModel<NavLanguageInfo> myLanguage;
        private ObservableCollection<NavLanguageInfo> myLanguages;
    }
}
