using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using GartaDex;

namespace Telrirex.GpUpdater.ViewModels
{
    /// <summary>
    /// The log window's view model: the logged operations as a tree, and the entry selected in it.
    /// </summary>
    [Obfuscation(Exclude = true)]
    internal class LogViewModel : ViewModelBase
    {
        private LogItem myCurrentItem;

        public LogViewModel(IEnumerable<LogItem> logItems)
        {
            LogItems = logItems.ToList();
        }

        public IEnumerable<LogItem> LogItems { get; }

        public LogItem CurrentItem
        {
            get => myCurrentItem;
            set
            {
                if (myCurrentItem != value)
                {
                    myCurrentItem = value;
                    OnPropertyChanged(nameof(CurrentItem));
                }
            }
        }
    }
}
