/*
 * Abstract base for licensing pages. Each page supplies its own title and shares a bindable
 * ActivateEnabled flag that derived pages set, with changes reported through ViewModelBase's
 * OnPropertyChanged.
 */
using GartaDex;
using System.Reflection;

namespace Telrirex.Licensing.ViewModels
{
    [Obfuscation(Exclude = true)]
    internal abstract class PageViewModel : ViewModelBase
    {
        #region Private Data Members

        private bool myActivateEnabled;

        #endregion

        #region Public Properties

        public abstract string Title { get; }

        public bool ActivateEnabled
        {
            get
            {
                return myActivateEnabled;
            }
            set
            {
                // Comparing first means that assigning the current value again raises no
                // PropertyChanged event.
                if (myActivateEnabled != value)
                {
                    myActivateEnabled = value;
                    OnPropertyChanged(nameof(ActivateEnabled));
                }
            }
        }

        #endregion
    } // PageViewModel
}
