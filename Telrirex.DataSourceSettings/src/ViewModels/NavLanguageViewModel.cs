/*
 * Wraps a NavLanguageInfo setting for display and comparison in language lists. Equality and
 * hashing follow the wrapped value, so a selection matches by language rather than by instance.
 */
using System;
using System.Globalization;
using System.Reflection;
using Telrirex.Data.Shared.Nav;
using GartaDex.Resources;

namespace Telrirex.DataSourceSettings.ViewModels
{
    [Obfuscation(Exclude = true)]
    class NavLanguageViewModel : SettingViewModel<NavLanguageInfo>
    {
        #region Methods

        public override String ToString()
        {
            // NoLoadLanguage is checked first, so it gets the resource message instead of a
            // culture name. The caption is always the code, a dash, then that text.
            String languageDisplayName = Value.Equals(NavLanguageInfo.NoLoadLanguage)
                ? StringResources.NoLanguageModuleMessage
                : new CultureInfo( Value.LCID ).DisplayName;

            return Value.Code + " - " + languageDisplayName;
        }

        public override bool Equals(Object obj)
        {
            var other = obj as NavLanguageViewModel;
            return other != null && Value.Equals(other.Value);
        }

        public override int GetHashCode()
        {
            return Value.GetHashCode();
        }

        #endregion
    }
}
