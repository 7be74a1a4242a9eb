/*
 * Holds one Active Directory user or group for editing in a list. It is built from a UserModel or
 * a GroupModel by splitting a "DOMAIN\name" string into Domain and Name. The security level, the
 * right to create data sources and the identity type are copied from the model. Later, making an
 * entry Admin through the SecurityLevel setter turns CanCreateDataSources on and tells the view
 * that the flag is no longer editable. IDataErrorInfo validation reports an empty Name or Domain.
 */
using System;
using System.ComponentModel;
using System.Linq;
using System.Reflection;
using TalbeTia.UI.ViewModels;
using Telrirex.Configuration.Console.Resources;
using Telrirex.Services.Shared.Models;
using GartaDex;
using GartaDex.Resources;
using BelviDor.Accounts.Shared;

namespace Telrirex.Configuration.Console.ViewModels
{
    [Obfuscation(Exclude = true)]
    internal class UserViewModel : ViewModelBase, IDataErrorInfo
    {
        private string myName;
        private string myDomain;
        private string myFullName;
        /// <summary>
        /// Null until first read, when it defaults to User.
        /// </summary>
        private EnumViewModel<SecurityLevel> mySecurityLevel;
        private bool myCanCreateDataSources;
        private bool myIsSelected;
        private string myEmailAddress;

        public string Name
        {
            get { return myName; }
            set
            {
                if (myName != value)
                {
                    myName = value;
                    OnPropertyChanged(nameof(Name));
                }
            }
        }

        public string Domain
        {
            get { return myDomain; }
            set
            {
                if (myDomain != value)
                {
                    myDomain = value;
                    OnPropertyChanged(nameof(Domain));
                }
            }
        }

        public string FullName
        {
            get
            {
                // This is not allowed to return null, and the ListView property editor does not handle null strings,
                // so return Name if the FullName property is not set.
                return myFullName ?? Name;
            }
            // Unlike Name and Domain, FullName and EmailAddress raise no change notification when
            // set.
            set { myFullName = value; }
        }

        public string EmailAddress
        {
            // A null address becomes an empty string on first read, and that empty string is kept.
            get { return myEmailAddress ?? (myEmailAddress = String.Empty); }
            set { myEmailAddress = value; }
        }

        public bool IsLoggedInUser
        {
            get
            {
                // Both the name and the domain must match the Windows account running the process;
                // a match on only one of them gives false.
                return Name.IsEquivalentTo(Environment.UserName) && Domain.IsEquivalentTo(Environment.UserDomainName);
            }
        }

        public EnumViewModel<SecurityLevel> SecurityLevel
        {
            // Constructors set Value on this wrapper instead of assigning a new one, so the Admin
            // handling in the setter does not run during construction.
            get { return mySecurityLevel ?? (mySecurityLevel = new EnumViewModel<SecurityLevel>(Services.Shared.Models.SecurityLevel.User)); }
            set
            {
                // This is a reference comparison, so a new wrapper holding the same level still
                // counts as a change. The value must not be null, because its Value is read next.
                if (mySecurityLevel != value)
                {
                    mySecurityLevel = value;
                    if (mySecurityLevel.Value == Services.Shared.Models.SecurityLevel.Admin)
                    {
                        // CanCreateDataSourcesIsEditable returns false if this user is an admin, so reset the property to true.
                        CanCreateDataSources = true;
                    }

                    OnPropertyChanged(nameof(SecurityLevel));
                    // CanCreateDataSourcesIsEditable is derived from the level, so it is announced
                    // along with it.
                    OnPropertyChanged(nameof(CanCreateDataSourcesIsEditable));
                }
            }
        }

        public bool CanCreateDataSourcesIsEditable
        {
            // Only the User level allows editing; Admin gives false.
            get { return SecurityLevel.Value == Services.Shared.Models.SecurityLevel.User; }
        }

        public bool CanCreateDataSources
        {
            get { return myCanCreateDataSources; }
            set
            {
                if (myCanCreateDataSources != value)
                {
                    myCanCreateDataSources = value;
                    OnPropertyChanged(nameof(CanCreateDataSources));
                }
            }
        }

        /// <summary>
        /// Set only by the constructors, to User or Group.
        /// </summary>
        public EnumViewModel<IdentityType> IdentityType { get; private set; }

        public bool IsSelected
        {
            get { return myIsSelected; }
            set
            {
                if (myIsSelected != value)
                {
                    myIsSelected = value;
                    OnPropertyChanged(nameof(IsSelected));
                }
            }
        }
        public Guid Uuid { get; private set; }

        /// <summary>Copy constructor.</summary>
        public UserViewModel(UserModel userModel)
        {
            if (userModel == null)
            {
                throw new ArgumentNullException(nameof(userModel));
            }

            // Only support AD users for now.
            var authLogin = userModel.Logins.FirstOrDefault(l => l.AuthenticationType == "ActiveDirectory");
            // Takes the first login whose AuthenticationType is "ActiveDirectory". If there is
            // none, username is null and the next check throws. Splitting on the backslash must
            // give exactly two parts: "DOMAIN\name" passes, while "name" (one part) and "a\b\c"
            // (three parts) are rejected. Empty parts such as "\name" pass here and are reported
            // by validation instead.
            var username = authLogin?.Username.Split('\\');
            if (username == null || username.Length != 2)
            {
                throw new ArgumentException("This viewmodel only supports AD users and groups");
            }

            // UserModel supports emails, so this VM should support it too.
            Domain = username[0];
            Name = username[1];
            FullName = userModel.Profile.FullName;
            EmailAddress = userModel.Profile.EmailAddress;
            SecurityLevel.Value = userModel.IsAdmin ? Services.Shared.Models.SecurityLevel.Admin : Services.Shared.Models.SecurityLevel.User;
            Uuid = userModel.Uuid;

            IdentityType = new EnumViewModel<IdentityType>(Services.Shared.Models.IdentityType.User);

            // Copied after the level, so the model's value stands even for admins, because the
            // Admin rule in the SecurityLevel setter was bypassed.
            CanCreateDataSources = userModel.CanCreateDataSources;
        }

        /// <summary>Copy constructor.</summary>
        public UserViewModel(GroupModel groupModel)
        {
            if (groupModel == null)
            {
                throw new ArgumentNullException(nameof(groupModel));
            }

            // Only support AD users for now.
            var username = groupModel.Name.Split('\\');
            if (username.Length != 2)
            {
                throw new ArgumentException("This viewmodel only supports AD users and groups");
            }

            Domain = username[0];
            Name = username[1];
            SecurityLevel.Value = groupModel.IsAdmin ? Services.Shared.Models.SecurityLevel.Admin : Services.Shared.Models.SecurityLevel.User;
            Uuid = groupModel.Uuid;

            IdentityType = new EnumViewModel<IdentityType>(Services.Shared.Models.IdentityType.Group);

            CanCreateDataSources = groupModel.CanCreateDataSources;
        }

        #region IDataErrorInfo

        public string Error
        {
            // Joins the Name and Domain messages; it is empty only when both are valid.
            get { return this[nameof(Name)] + this[nameof(Domain)]; }
        }

        /// <summary>
        /// Gets the validation error message for a specified property.
        /// This method is part of the IDataErrorInfo implementation used to check for user input errors.
        /// </summary>
        /// <param name="columnName">The name of the property to validate.</param>
        /// <returns>A string containing the validation error message for the specified property. If there is no error, the method returns an empty string.</returns>
        public string this[string columnName]
        {
            get
            {
                // Only Name and Domain are validated; any other property name returns an empty
                // string.
                switch (columnName)
                {
                    case nameof(Name):
                        if (string.IsNullOrEmpty(Name))
                        {
                            return ConsoleResources.InvalidUsernameMessage;
                        }
                        break;
                    case nameof(Domain):
                        if (string.IsNullOrEmpty(Domain))
                        {
                            return ConsoleResources.InvalidDomainNameMessage;
                        }
                        break;
                }
                return string.Empty;
            }
        }

        #endregion
    }
}
