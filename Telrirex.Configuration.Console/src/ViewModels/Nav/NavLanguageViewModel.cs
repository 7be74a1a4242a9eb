/*
 * Wraps a NavLanguageInfo for display in a list. ToString shows the language code and a language
 * name, and equality and hashing compare only the LCID, so two instances for the same language
 * match.
 */
using System;
using Telrirex.Data.Shared;
using System.Globalization;
using System.Windows;
using Telrirex.Data.Shared.Nav;
using GartaDex;
using GartaDex.Resources;

namespace Telrirex.Configuration.Console.ViewModels.Nav
{
    [System.Reflection.Obfuscation(Exclude = true)]
    class NavLanguageViewModel : ViewModelBase
    {
        private NavLanguageInfo LanguageInfo { get; set; }

        public int LCID
        {
            get { return this.LanguageInfo.LCID; }
        }

        public NavLanguageViewModel(NavLanguageInfo info)
        {
            this.LanguageInfo = info;
        }

        public override string ToString()
        {
            string languageName;
            // The NoLoadLanguage entry shows a resource message. Every other entry asks
            // CultureInfo for a display name from its LCID, so an LCID that CultureInfo does not
            // know would throw here.
            if (this.LanguageInfo.Equals(NavLanguageInfo.NoLoadLanguage))
                languageName = StringResources.NoLanguageModuleMessage;
            else
                languageName = new CultureInfo(this.LanguageInfo.LCID).DisplayName;

            return String.Format("{0} - {1}",
                this.LanguageInfo.Code, languageName);
        }

        public override bool Equals(object obj)
        {
            var target = obj as NavLanguageViewModel;
            if (target == null)
                return false;
            return this.LCID == target.LCID;
        }

        public override int GetHashCode()
        {
            return this.LCID.GetHashCode();
        }
    }
}
