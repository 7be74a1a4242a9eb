namespace Telrirex.Configuration.Console.ViewModels.Ado
{
    using System;
    using System.Globalization;
    using System.Reflection;
    using TalbeTia.UI.ViewModels;
    using Telrirex.Services.Shared.Models;
    using GartaDex;

    [Obfuscation(Exclude = true)]
    internal class ConnectionStringSettingViewModel : DataSourceSettingViewModel<string>
    {
        public string AttributeName { get; private set; }

        public bool IsEncrypted { get; set; }

        /// <summary>
        /// An encrypted user id attribute still displays in the clear. Only other encrypted
        /// attributes display as encrypted.
        /// </summary>
        public bool DisplayEncrypted => this.IsEncrypted && !AdoConnectionStringSetting.IsUserIdAttribute(this.AttributeName);

        public ConnectionStringSettingViewModel(string attributeName, SettingValue<string> settingValue)
            : base(settingValue)
        {
            JetLogger.Instance.Log();
            // The name is title-cased with the invariant culture, so "user id" becomes "User Id".
            // This is the name later lookups use, and the name written back into the rebuilt
            // connection string.
            this.AttributeName = CultureInfo.InvariantCulture.TextInfo.ToTitleCase(attributeName);
        }
    }
}
