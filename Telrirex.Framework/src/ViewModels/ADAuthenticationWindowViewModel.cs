using GartaDex;
using GartaDex.Resources;
using Telrirex.Services.Shared;
using Telrirex.Services.Shared.Models;

using System;
using System.ComponentModel;

namespace Telrirex.Framework.ViewModels
{
    /// <summary>
    /// ViewModel for the Active Directory Authentication Window.
    /// </summary>
    [System.Reflection.Obfuscation(Exclude=true)]
    internal class ADAuthenticationWindowViewModel : ViewModelBase, IDataErrorInfo
    {
        private string myUser;
        private string myPassword;

        #region Public Properties

        /// <summary>
        /// Gets or sets the user name to authenticate.
        /// </summary>
        public string User
        {
            get
            {
                return this.myUser;
            }
            set
            {
                if (this.myUser != value)
                {
                    this.myUser = value;
                    // Unlike the Password setter, this does not raise CanAuthenticate, because
                    // validation only ever looks at the password.
                    this.OnPropertyChanged(nameof(this.User));
                }
            }
        }
        /// <summary>
        /// Gets or sets the password of the specified user.
        /// </summary>
        public string Password
        {
            get
            {
                return this.myPassword;
            }
            set
            {
                if (this.myPassword != value)
                {
                    this.myPassword = value;
                    this.OnPropertyChanged(nameof(this.Password));
                    // CanAuthenticate depends on the password through Error, so the view must
                    // re-query it after each change.
                    this.OnPropertyChanged(nameof(this.CanAuthenticate));
                }
            }
        }
        /// <summary>
        /// Gets a value indicating whether the values specified for User and Password result
        /// in valid credentials.
        /// </summary>
        public bool CanAuthenticate
        {
            get
            {
                // Error only reports the password, so the user name never blocks sign-in, even
                // when empty.
                return this.Error == null;
            }
        }
        /// <summary>
        /// Gets the message that precedes the user credential entry controls.
        /// </summary>
        public string EnterYourCredentialsMessage
        {
            get
            {
                return String.Format(StringResources.EnterYourPasswordMessage, this.TargetApplication);
            }
        }
        #endregion //Public Properties
        #region Private Properties
        /// <summary>
        /// Gets or sets a value indicating whether the Password has changed since
        /// the ViewModel has been instantiated at least once.
        /// </summary>
        /// <value>
        /// <c>true</c> if the Password property has been successfully initialized
        /// for the first time since the ViewModel has been instantiated; 
        /// else, <c>false</c>.
        /// </value>
        /// <remarks>
        /// PasswordBox controls provide no mechanism to initialize its Password
        /// property.  However, it does automatically call the TextBox.TextChanged
        /// event whenever the Password property is changed and this event is what
        /// is bound to ViewModel.Password property.  This flag is used to prevent
        /// automatic validation of the Password property when it is first initialized.
        /// </remarks>
        private bool HasInitializedPassword { get; set; }
        /// <summary>
        /// Gets the target application name.
        /// </summary>
        private string TargetApplication { get; }
        /// <summary>
        /// Gets the object used to connect to the data source.
        /// </summary>
        private IDataSourceService DataSourceService { get; }

        #endregion //Private Properties
        /// <summary>
        /// Initializes a new instance of the <see cref="ADAuthenticationWindowViewModel"/> class.
        /// </summary>
        /// <param name="targetApplication">The target application name.</param>
        /// <param name="initialUser">The user name to initialize the ViewModel with.</param>
        /// <param name="dataSourceService">The data source service.</param>
        /// <exception cref="ArgumentNullException">The targetApplication, initialUser and dataSourceService parameters cannot be null or empty.</exception>
        public ADAuthenticationWindowViewModel(string targetApplication, string initialUser, IDataSourceService dataSourceService)
        {
            if (string.IsNullOrEmpty(targetApplication))
            {
                // An empty string is rejected as well as null, both reported as
                // ArgumentNullException.
                throw new ArgumentNullException(nameof(targetApplication));
            }
            if (string.IsNullOrEmpty(initialUser))
            {
                throw new ArgumentNullException(nameof(initialUser));
            }
            this.TargetApplication = targetApplication;
            // Going through the setter raises PropertyChanged during construction; nothing can be
            // subscribed yet, so it only records the value.
            this.User = initialUser;
            this.DataSourceService = dataSourceService ?? throw new ArgumentNullException(nameof(dataSourceService));
        }
        /// <summary>
        /// Attempts to use the current User name and Password to sign the current instance of Excel into
        /// Telrirex Reports to access a data source.
        /// </summary>
        /// <returns><c>true</c> if authentication succeeds; <c>false</c> if authentication fails.</returns>
        public bool SignIn()
        {
            try
            {
                // extract the domain from the user
                string user, domain;
                var userParts = this.User.Split('\\');
                if (userParts != null
                    && userParts.Length == 2)
                {
                    domain = userParts[0];
                    user = userParts[1];
                }
                else
                {
                    domain = null;
                    user = this.User;
                }

                var credentials = new UserCredentials(domain, user, this.Password);
                this.DataSourceService.UpdateUserPassword(credentials);

                // Success means only that UpdateUserPassword returned without throwing.
                return true;
            }
            catch
            {
                // all exceptions are caught and swallowed and result in failed authentication
                this.Password = null;
            }
            // Reached only after an exception; the cleared password makes validation report the
            // invalid-password message.
            return false;
        }
        /// <summary>
        /// Gets text that describes an error state of this view model.
        /// </summary>
        public string Error
        {
            get
            {
                return this["Password"];
            }
        }
        /// <summary>
        /// Gets text that describes an error state of a property in this view model.
        /// </summary>
        /// <param name="propertyName">The name of the property.</param>
        public string this[string propertyName]
        {
            get
            {
                // The first validation query is skipped because a PasswordBox reports its initial,
                // empty value; flagging it would show an error before the user types. This indexer
                // therefore has a side effect on its first call, whichever property is asked
                // about.
                if (this.HasInitializedPassword)
                {
                    if ("Password" == propertyName
                        && string.IsNullOrEmpty(this.Password))
                    {
                        // A null password counts as invalid here, including the one set after a
                        // failed sign-in.
                        return StringResources.InvalidPasswordMessage;
                    }
                }
                else
                {
                    this.HasInitializedPassword = true;
                }

                return null;
            }
        }
    }
}
