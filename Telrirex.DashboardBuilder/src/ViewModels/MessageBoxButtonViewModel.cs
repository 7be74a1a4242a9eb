/*
 * Holds one message box button's state: its caption text, an arbitrary Data value handed back to
 * whoever showed the box when that button is clicked, and the cancel and default flags the box
 * uses to pick a button on close and to set initial focus.
 */
using GartaDex;
using System.Reflection;
using System.Windows;

namespace Telrirex.DashboardBuilder.ViewModels
{
    [Obfuscation(Exclude = true)]
    internal class MessageBoxButtonViewModel : ViewModelBase
    {
        private string myText;
        private object myData;
        private bool myIsCancel;
        private bool myIsDefault;

        public string Text
        {
            get { return myText; }
            set
            {
                SetProperty(ref myText, value, "Text");
            }
        }

        public object Data
        {
            get { return myData; }
            set
            {
                SetProperty(ref myData, value, "Data");
            }
        }

        public bool IsCancel
        {
            get { return myIsCancel; }
            set
            {
                SetProperty(ref myIsCancel, value, "IsCancel");
            }
        }

        public bool IsDefault
        {
            get { return myIsDefault; }
            set
            {
                SetProperty(ref myIsDefault, value, "IsDefault");
            }
        }
    }
}
