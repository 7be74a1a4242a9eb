namespace Telrirex.Setup.BootstrapperLibrary.ViewModels
{
    using Telrirex.Setup.BootstrapperLibrary.Resources;
    using Microsoft.Tools.WindowsInstallerXml.Bootstrapper;
    using System;
    using System.ComponentModel;
    using System.Reflection;

    /// <summary>
    /// Represents an activation page in a bootstrapper UI.
    /// </summary>
    [Obfuscation(Exclude = true)]
    internal class ActivationViewModel : ConfigurationPageViewModelBase, IDataErrorInfo
    {
        /// <summary>
        /// Null until first read or write; the getter then seeds it from the "ActivationCode"
        /// engine variable.
        /// </summary>
        private string myActivationCode;
        /// <summary>
        /// Starts false, so an empty code is accepted until the setter below is called with true.
        /// </summary>
        private bool myIsActivationCodeRequired = false;

        /// <summary>
        /// Gets the caption corresponding to the activation code text box.
        /// </summary>
        public string ActivationCodeCaption =>
            IsActivationCodeRequired ? BootstrapperResources.ActivationCodeCaptionV2 : BootstrapperResources.ActivationCodeCaptionOptional;

        /// <summary>
        /// Gets or sets the activation code entered by the user.
        /// </summary>
        public string ActivationCode
        {
            get
            {
                string variableValue;
                // The engine variable is only consulted while the field is null. After a value has
                // been read or set, the field alone is used.
                if (myActivationCode == null && TryReadVariable("ActivationCode", out variableValue))
                {
                    myActivationCode = variableValue;
                }

                return myActivationCode;
            }
            set
            {
                // Skips the engine write and change notifications when the text is unchanged, so a
                // binding echo does not re-raise events.
                if (!string.Equals(myActivationCode, value))
                {
                    myActivationCode = value;
                    // Keeps the engine variable in step with the UI so the bundle sees the code
                    // the user typed.
                    WriteVariable("ActivationCode", value);
                    OnPropertyChanged(nameof(ActivationCode));
                    // Next availability depends on the code, so the command state must be
                    // re-queried on every edit.
                    OnPropertyChanged(nameof(IsNextEnabled));
                }
            }
        }

        /// <summary>
        /// Gets or sets whether the activation code is required. This should be set on bundle installer
        /// location change.
        /// </summary>
        public bool IsActivationCodeRequired
        {
            get
            {
                return myIsActivationCodeRequired;
            }
            set
            {
                if (myIsActivationCodeRequired != value)
                {
                    myIsActivationCodeRequired = value;
                    // The required-fields marker follows the required flag.
                    IsRequiredFieldsTagVisible = value;

                    OnPropertyChanged(nameof(IsActivationCodeRequired));
                    // The caption text is derived from the required flag, so it must be refreshed
                    // with it.
                    OnPropertyChanged(nameof(ActivationCodeCaption));
                }
            }
        }

        /// <inheritdoc/>
        public override int PageOrder => 10;

        /// <summary>
        /// Suppresses the first validation error only. It is set on the first invalid check and
        /// never cleared afterwards.
        /// </summary>
        private bool HasActivationCodeValidated { get; set; } = false;

        /// <summary>
        /// Initializes a new instance of the <see cref="ActivationViewModel"/> class.
        /// </summary>
        /// <param name="title">The page title.</param>
        /// <param name="engineVariables">The engine variables.</param>
        public ActivationViewModel(string title, Engine.Variables<string> engineVariables)
            : base(title, engineVariables)
        {
        }

        /// <inheritdoc/>
        public string Error { get; private set; }

        /// <inheritdoc/>
        public string this[string propertyName]
        {
            get
            {
                if (propertyName == nameof(ActivationCode))
                {
                    // Only return error if it's invalid after validation has already occurred. Due
                    // to the nature of the MVVM pattern and inherent data-binding of IDataErrorInfo,
                    // any silly activation code will get flagged as wrong if we don't wait to see
                    // what the user typed in.
                    if (!IsActivationCodeValid())
                    {
                        // From the second invalid evaluation onward the message is shown. For
                        // example, an empty required box on first bind shows nothing, but the next
                        // check after typing "abc" shows the message.
                        if (HasActivationCodeValidated)
                        {
                            return BootstrapperResources.EnterValidActivationCodeMessage;
                        }

                        // The first invalid evaluation, typically the initial binding, returns no
                        // error and only arms the flag.
                        HasActivationCodeValidated = true;
                    }
                }

                return null;
            }
        }

        /// <inheritdoc/>
        public override bool IsNextEnabled => IsActivationCodeValid();

        /// <summary>
        /// Determines whether the current activation code data is valid.
        /// </summary>
        /// <returns>A value indicating whether the current activation code data is valid.</returns>
        private bool IsActivationCodeValid()
        {
            Guid activationCode;
            // Valid when the code is optional and left empty, or when it parses as a Guid. For
            // example, "" is valid only when not required, and "abc" is never valid.
            return (!IsActivationCodeRequired && string.IsNullOrEmpty(ActivationCode)) ||
                   Guid.TryParse(ActivationCode, out activationCode);
        }
    }
}
