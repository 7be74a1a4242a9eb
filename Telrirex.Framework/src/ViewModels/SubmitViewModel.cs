/*
 * Holds a submit message for binding, storing null as an empty string and raising a change only
 * when the incoming value differs from the stored one.
 */
using System.Reflection;
using GartaDex;

namespace Telrirex.Framework.ViewModels
{
    [Obfuscation(Exclude = true)]
    internal class SubmitViewModel: ViewModelBase
    {
        private string mySubmitMessage;

        public string SubmitMessage
        {
            get
            {
                return mySubmitMessage;
            }
            set
            {
                if (mySubmitMessage != value)
                {
                    mySubmitMessage = value ?? string.Empty;
                    OnPropertyChanged(nameof(SubmitMessage));
                }
            }
        }
    }
}
