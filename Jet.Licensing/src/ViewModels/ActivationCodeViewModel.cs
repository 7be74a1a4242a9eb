/*
 * View model for the activation-code entry page. The code is held as a nullable Guid. Setting it
 * enables Activate only for a non-null value, and disabling the controls while a request runs also
 * disables Activate. The IDataErrorInfo indexer reports a validation message while no code is set.
 * The window reads ActivationCode, ControlsEnabled and ProgressVisible when it queues online
 * activation or builds an email request.
 */
namespace Telrirex.Licensing.ViewModels
{
    #region Usings

    using GartaDex.Resources;
    using System;
    using System.ComponentModel;
    using System.Reflection;

    #endregion

    [Obfuscation(Exclude = true)]
    internal class ActivationCodeViewModel : PageViewModel, IDataErrorInfo
    {
        #region Fields

        private Guid? myActivationCode;
        private bool myProgressVisible;
        private bool myControlsEnabled;
        private bool myTextboxIsFocused;

        #endregion

        #region Constructor

        public ActivationCodeViewModel()
        {
            // Order matters: the ControlsEnabled setter also sets ActivateEnabled to true, so
            // ActivateEnabled = false must come after it for the page to start with Activate off
            // until a code is entered.
            this.ControlsEnabled = true;
            this.ProgressVisible = false;
            this.ActivateEnabled = false;
            // This writes the field directly, so no change notification is raised for the initial
            // focus.
            this.myTextboxIsFocused = true;
        }

        #endregion

        #region Properties

        public override string Title
        {
            get
            {
                return StringResources.EnterActivationCodeCaption;
            }
        }

        public Guid? ActivationCode
        {
            get
            {
                return this.myActivationCode;
            }

            set
            {
                if (this.myActivationCode != value)
                {
                    this.myActivationCode = value;
                    // Clearing the code to null turns Activate off. Any Guid, including
                    // Guid.Empty, turns it on.
                    this.ActivateEnabled = this.myActivationCode != null;
                    this.OnPropertyChanged("ActivationCode");
                }
            }
        }

        public bool ProgressVisible
        {
            get
            {
                return this.myProgressVisible;
            }

            set
            {
                if (this.myProgressVisible != value)
                {
                    this.myProgressVisible = value;
                    this.OnPropertyChanged("ProgressVisible");
                }
            }
        }

        public bool ControlsEnabled
        {
            get
            {
                return this.myControlsEnabled;
            }

            set
            {
                if (this.myControlsEnabled != value)
                {
                    this.myControlsEnabled = value;
                    // Activate follows the controls both ways, so enabling the controls again
                    // turns Activate on even when ActivationCode is null.
                    this.ActivateEnabled = value;
                    this.OnPropertyChanged("ControlsEnabled");
                }
            }
        }

        public bool TextboxIsFocused
        {
            get
            {
                return this.myTextboxIsFocused;
            }

            set
            {
                if (this.myTextboxIsFocused != value)
                {
                    this.myTextboxIsFocused = value;
                    this.OnPropertyChanged("TextboxIsFocused");
                }
            }
        }

        public string Error { get; private set; }

        public string this[string columnName]
        {
            get
            {
                // The column name is ignored: every bound property gets the same message while
                // ActivationCode is null, and null (no error) once a code is set.
                return (this.ActivationCode == null) ? StringResources.ActivationCodeValidationMessage : null;
            }
        }
        #endregion
    }
}
