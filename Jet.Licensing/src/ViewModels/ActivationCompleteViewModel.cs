/*
 * Holds the fixed title, message and success flag for a finished activation page, all set once in
 * the constructor. The inherited ActivateEnabled flag is turned on only when the outcome was not a
 * success.
 */
using System.Reflection;
namespace Telrirex.Licensing.ViewModels
{
    [Obfuscation(Exclude = true)]
    internal class ActivationCompleteViewModel : PageViewModel
    {
        #region Public Properties

        public override string Title { get; }
        public string Message { get; }
        public bool Success { get; }

        #endregion

        #region Public Methods

        public ActivationCompleteViewModel(string title, string message, bool success)
        {
            Title = title;
            Message = message;
            Success = success;
            // Inverting success means a failed result sets ActivateEnabled to true, while a
            // success leaves it false.
            ActivateEnabled = !success;
        } // ActivationCompleteViewModel

        #endregion
    } // ActivationCompleteViewModel
}
