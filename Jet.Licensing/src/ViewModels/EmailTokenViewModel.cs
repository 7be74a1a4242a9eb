/*
 * Backs a page where an activation token is typed in, with its caption taken from StringResources.
 * Changing the token recomputes the inherited ActivateEnabled flag, so activation is enabled only
 * while the token is non-empty.
 */
using GartaDex.Resources;
using System.Reflection;

namespace Telrirex.Licensing.ViewModels
{
    [Obfuscation(Exclude = true)]
    internal class EmailTokenViewModel : PageViewModel
    {
        #region Private Data Members

        private string myActivationToken;

        #endregion

        #region Public Properties

        public override string Title => StringResources.EnterActivationTokenCaption;

        public string ActivationToken
        {
            get
            {
                return myActivationToken;
            }
            set
            {
                // Assigning an equal value returns early, so no notification fires and
                // ActivateEnabled is not recomputed.
                if (myActivationToken != value)
                {
                    myActivationToken = value;
                    // Null or empty text disables activation. This line runs before the token's
                    // own notification, so any ActivateEnabled change event is raised first.
                    ActivateEnabled = !string.IsNullOrEmpty(myActivationToken);
                    OnPropertyChanged(nameof(ActivationToken));
                }
            }
        }

        #endregion
    } // EmailTokenViewModel
}
