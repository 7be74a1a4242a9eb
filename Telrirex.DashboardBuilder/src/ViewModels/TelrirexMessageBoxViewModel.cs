/*
 * Backs the message box window with a caption, a message and an observable list of button view
 * models that the constructor fills in the order the buttons were passed.
 */
using GartaDex;
using System.Collections.ObjectModel;
using System.Reflection;

namespace Telrirex.DashboardBuilder.ViewModels
{
    [Obfuscation(Exclude = true)]
    internal class TelrirexMessageBoxViewModel : ViewModelBase
    {
        private string myCaption;
        private string myMessage;
        private ObservableCollection<MessageBoxButtonViewModel> myButtons;

        public string Caption
        {
            get { return myCaption; }
            set
            {
                SetProperty(ref myCaption, value, "Caption");
            }
        }

        public string Message
        {
            get { return myMessage; }
            set
            {
                SetProperty(ref myMessage, value, "Message");
            }
        }

        public ObservableCollection<MessageBoxButtonViewModel> Buttons
        {
            get
            {
                // Created on first access so the list exists before the constructor adds to it.
                if (myButtons == null)
                {
                    myButtons = new ObservableCollection<MessageBoxButtonViewModel>();
                }
                return myButtons;
            }
        }

        public TelrirexMessageBoxViewModel(string message, string caption, params MessageBoxButtonViewModel[] buttons)
        {
            Caption = caption;
            Message = message;
            // A params call with no buttons leaves the list empty; an explicit null array makes
            // this loop throw.
            foreach (MessageBoxButtonViewModel button in buttons)
            {
                Buttons.Add(button);
            }
        }
    }
}
