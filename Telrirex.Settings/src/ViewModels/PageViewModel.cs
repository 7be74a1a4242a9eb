using System.Reflection;
using GartaDex;

namespace Telrirex.Settings.ViewModels
{
    /// <summary>
    /// One page of the settings window: the header shown above the page and the caption shown in
    /// the page list. The page's values live in JetSettings, so Refresh re-reads all of them.
    /// </summary>
    [Obfuscation(Exclude = true)]
    internal abstract class PageViewModel : ViewModelBase
    {
        protected PageViewModel(string header, string caption)
        {
            Header = header;
            Caption = caption;
        }

        public string Header { get; }

        public string Caption { get; }

        /// <summary>
        /// An empty property name tells bindings that every property may have changed.
        /// </summary>
        public virtual void Refresh()
        {
            OnPropertyChanged(string.Empty);
        }
    }
}
