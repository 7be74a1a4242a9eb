/*
 * Base for settings pages. It holds a header and a caption, and each raises PropertyChanged only
 * when its new text differs from the old.
 */
using System.Reflection;
using GartaDex;

namespace Telrirex.DataSourceSettings.ViewModels
{
    [Obfuscation(Exclude = true)]
    internal class PageViewModel : ViewModelBase, IPageViewModel
    {
        public string Header
        {
            get => myHeader;
            set
            {
                // Strings compare by value, so assigning equal text raises no notification.
                if (myHeader != value)
                {
                    myHeader = value;
                    OnPropertyChanged();
                }
            }
        }

        public string Caption
        {
            get => myCaption;
            set
            {
                if (myCaption != value)
                {
                    myCaption = value;
                    OnPropertyChanged();
                }
            }
        }


        public PageViewModel(string header, string caption)
        {
            // Goes through the setters, so the fields are set the same way as later edits.
            Header = header;
            Caption = caption;
        }


        private string myHeader;
        private string myCaption;
    }
}
