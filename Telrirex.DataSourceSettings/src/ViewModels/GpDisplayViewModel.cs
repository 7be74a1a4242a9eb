using System.Reflection;
using GartaDex.Resources;
using Telrirex.Data.Shared.Ado;

namespace Telrirex.DataSourceSettings.ViewModels
{
    /// <summary>
    /// The display page of a GP source: the ADO display options, with the GP wording for the
    /// friendly-name (caption) settings.
    /// </summary>
    [Obfuscation(Exclude = true)]
    internal class GpDisplayViewModel : AdoDisplayViewModel
    {
        public GpDisplayViewModel(AdoDataSourceInfo info, string header, string caption)
            : base(info, header, caption)
        {
        }

        public override string EnableLanguageCaptionsCaption => StringResources.FriendlyNamesGpPropertyCaption;

        public override string LanguageLabelCaption => StringResources.FriendlyNamesGroupGpPropertyCaption;

        protected override string CaptionsNotInstalledMessage => StringResources.FriendlyNamesNotInstalledMessage;
    }
}
