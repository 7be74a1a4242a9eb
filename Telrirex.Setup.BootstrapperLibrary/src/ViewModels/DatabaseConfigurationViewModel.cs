/*
 * Edits the database settings the setup needs: server, database name, authentication mode, SQL
 * credentials and a list of databases to pick from. The values live on the shared ServiceTier
 * model and are mirrored into engine variables. Each getter fills a null model value from its
 * engine variable on first read. If there is none, it goes through its own setter with a default,
 * so the default is written back and announced too. Changing the server flags the database list as
 * stale, and ReloadDatabases re-queries it when called. Validation runs per field through the
 * IDataErrorInfo indexer, and IsNextEnabled requires all five checks to pass.
 */
using Telrirex.Setup.BootstrapperLibrary.Models;
using Telrirex.Setup.BootstrapperLibrary.Resources;
using GartaDex;

using Microsoft.Tools.WindowsInstallerXml.Bootstrapper;

using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Reflection;
using System.Security;
using System.Security.Cryptography;
using System.Text;

namespace Telrirex.Setup.BootstrapperLibrary.ViewModels
{
    [Obfuscation(Exclude = true)]
    internal class DatabaseConfigurationViewModel : ConfigurationPageViewModelBase, IDataErrorInfo
    {
        /// <summary>
        /// Kept only on this object and announced on change; unlike the other settings it writes no
        /// engine variable.
        /// </summary>
        bool myCreateNewDatabase;
        /// <summary>
        /// Cached database list; null until Databases is first read.
        /// </summary>
        List<string> myDatabases;

        /// <summary>
        /// Database server.
        /// </summary>
        public string DatabaseServer
        {
            get
            {
                if (ServiceTier.DatabaseServer == null)
                {
                    // When the variable is missing, the default goes through the setter, so
                    // "(local)" is also written to the DatabaseServer variable and change
                    // notifications fire.
                    if (this.TryReadVariable("DatabaseServer", out string value))
                        ServiceTier.DatabaseServer = value;
                    else
                        DatabaseServer = "(local)";
                }
                return ServiceTier.DatabaseServer;
            }
            set
            {
                // The comparison happens before normalizing. So setting "." while the value is
                // already "(local)" still passes, becomes "(local)" and is written again.
                if (ServiceTier.DatabaseServer != value)
                {
                    //If we're working with a local instance force it back to (local) for consistency
                    if (String.IsNullOrEmpty(value) || value.Equals(".") || value.ToLower().Equals("localhost"))
                        value = "(local)";
                    ServiceTier.DatabaseServer = value;
                    WriteVariable("DatabaseServer", value);
                    OnPropertyChanged("DatabaseServer");
                    // CanSearchForDatabases and IsAzureSqlServer are derived from the server, so
                    // bindings must re-read them. RefreshDatabases lets the next ReloadDatabases
                    // query the new server.
                    OnPropertyChanged("CanSearchForDatabases");
                    OnPropertyChanged("IsAzureSqlServer");
                    RefreshDatabases = true;
                }
            }
        }

        /// <summary>
        /// Database where Telrirex services data will be stored.
        /// </summary>
        public string DatabaseName
        {
            get
            {
                if(ServiceTier.DatabaseName == null)
                {
                    if (this.TryReadVariable("DatabaseName", out string value))
                        ServiceTier.DatabaseName = value;
                    else
                        DatabaseName = "TelrirexServices";
                }
                return ServiceTier.DatabaseName;
            }
            set
            {
                if (ServiceTier.DatabaseName != value)
                {
                    ServiceTier.DatabaseName = value;
                    WriteVariable("DatabaseName", value);
                    OnPropertyChanged("DatabaseName");
                }
            }
        }

        /// <summary>
        /// Database user.
        /// </summary>
        public string DatabaseUser
        {
            get
            {
                if (ServiceTier.DatabaseUser == null)
                {
                    // The engine variable is named "DatabaseUsername", not the property name; the
                    // setter writes the same name.
                    if (this.TryReadVariable("DatabaseUsername", out string value))
                        ServiceTier.DatabaseUser = value;
                    else
                        DatabaseUser = String.Empty;
                }
                return ServiceTier.DatabaseUser;
            }
            set
            {
                if (ServiceTier.DatabaseUser != value)
                {
                    ServiceTier.DatabaseUser = value;
                    WriteVariable("DatabaseUsername", value);
                    OnPropertyChanged("DatabaseUser");
                }
            }
        }

        /// <summary>
        /// Database password.
        /// </summary>
        public SecureString DatabasePassword
        {
            get
            {
                if (ServiceTier.DatabasePassword == null)
                {
                    // The variable holds plain text, which is wrapped into a SecureString for the
                    // model.
                    if (this.TryReadVariable("DatabasePassword", out string value))
                        ServiceTier.DatabasePassword = value.ConvertToSecureString();
                    else
                        DatabasePassword = string.Empty.ConvertToSecureString();
                }
                return ServiceTier.DatabasePassword;
            }

            set
            {
                // SecureString is compared by reference, so any new instance counts as a change
                // even when its text is identical.
                if (ServiceTier.DatabasePassword != value)
                {
                    ServiceTier.DatabasePassword = value;
                    // The password is turned back into plain text and UTF-8 bytes, then protected
                    // with DPAPI in machine scope without extra entropy. The result is stored as
                    // base64 under "DatabaseUserPassword".
                    var encryptedPassword = ProtectedData.Protect(Encoding.UTF8.GetBytes(value.ConvertToUnsecureString()), null, DataProtectionScope.LocalMachine);
                    WriteVariable("DatabaseUserPassword", Convert.ToBase64String(encryptedPassword));
                    OnPropertyChanged("DatabasePassword");
                }
            }
        }

        /// <summary>
        /// TRUE - enables Sql Server authentication; otherwise FALSE.
        /// </summary>
        public bool UseDatabaseAuthentication
        {
            get
            {
                return ServiceTier.UseDatabaseAuthentication;
            }

            set
            {
                if (ServiceTier.UseDatabaseAuthentication != value)
                {
                    ServiceTier.UseDatabaseAuthentication = value;
                    OnPropertyChanged("UseDatabaseAuthentication");
                    // ValidateDatabaseUser depends on this flag, so turning SQL authentication off
                    // makes bindings re-query the user field and clear its error.
                    if (!ServiceTier.UseDatabaseAuthentication)
                        OnPropertyChanged("DatabaseUser");
                    // Keeps the "DatabaseSecurity" variable in step with the flag.
                    UpdateDatabaseAuthenticationType();
                }
            }
        }

        public bool CreateNewDatabase
        {
            get
            {
                return myCreateNewDatabase;
            }

            set
            {
                if (myCreateNewDatabase != value)
                {
                    myCreateNewDatabase = value;
                    OnPropertyChanged("CreateNewDatabase");
                }
            }
        }

        /// <summary>
        /// Virtual so derived pages can supply their own group names.
        /// </summary>
        public virtual string AuthenticationButtonGroup => "DefaultAuthenticationGroup";

        public virtual string DatabaseCreationButtonGroup => "DefaultDatabaseGroup";

        public List<string> Databases
        {
            get
            {
                if (myDatabases == null)
                {
                    // Seeded with the current DatabaseName so the list has an entry before any
                    // query. The refresh flag is set so a later ReloadDatabases fetches the real
                    // list.
                    myDatabases = new List<String>(new string[] { DatabaseName });
                    RefreshDatabases = true;
                }

                return myDatabases;
            }

            private set
            {
                myDatabases = value;
                OnPropertyChanged("Databases");
            }
        }

        /// <summary>
        /// The setter turns empty input into "(local)", so this is false only when a null or empty
        /// value came straight from the engine variable.
        /// </summary>
        public bool CanSearchForDatabases => !String.IsNullOrEmpty(DatabaseServer);

        public bool AllowNewDatabase { get; set; }

        public bool IsAzureSqlServer
        {
            get
            {
                // Reading this property has a side effect: it sets UseDatabaseAuthentication to
                // match, forcing SQL authentication on for Azure servers and off for all others.
                var isAzureSqlServer = ServiceInstallerHelper.IsAzureSqlServer(DatabaseServer);
                UseDatabaseAuthentication = isAzureSqlServer;
                return isAzureSqlServer;
            }
        }

        public override int PageOrder => 30;

        /// <summary>
        /// Set by a server change or by the first read of Databases; ReloadDatabases queries only
        /// while it is true.
        /// </summary>
        bool RefreshDatabases { get; set; }

        private Models.ServiceTier ServiceTier { get; }

        #region Constructor

        public DatabaseConfigurationViewModel(string title, ServiceTier serviceTier, Engine.Variables<string> engineVariables) : base(title, engineVariables)
        {
            ServiceTier = serviceTier;
            // Writes the initial "DatabaseSecurity" value from the model's flag, because the
            // property setter only writes it on a change.
            UpdateDatabaseAuthenticationType();
            IsRequiredFieldsTagVisible = true;
        }

        #endregion

        #region Functions

        public void ReloadDatabases()
        {
            // Skips the query when no server is known or nothing has marked the list stale.
            if (CanSearchForDatabases && RefreshDatabases)
                Databases = GetDatabases();
        }

        List<string> GetDatabases()
        {
            var databases = new List<string>();
            // The wait cursor is held for the whole query and released by the using block even if
            // the query throws.
            using (new WpfWaitCursor()) 
            {
                // Azure servers are queried with the SQL user and the password in plain text;
                // other servers are queried by name only. This call also resets the authentication
                // flag through IsAzureSqlServer.
                if (IsAzureSqlServer)
                    databases.AddRange(DatabaseUtility.GetSqlDatabases(DatabaseServer, false, DatabaseUser, DatabasePassword.ConvertToUnsecureString()));
                else
                    databases.AddRange(DatabaseUtility.GetSqlDatabases(DatabaseServer));
            }
            return databases;
        }

        string ValidateUseDatabaseAuthentication()
        {
            // Reads the model flag and the DatabaseUser getter, which may first load the user from
            // its variable.
            if (ServiceTier.UseDatabaseAuthentication && String.IsNullOrEmpty(DatabaseUser))
                return BootstrapperResources.NoUserCaption;

            return null;
        }

        string ValidateDatabaseUser()
        {
            // Same rule and message as ValidateUseDatabaseAuthentication, but it reads the
            // property flag and the raw model value.
            if (UseDatabaseAuthentication && String.IsNullOrEmpty(ServiceTier.DatabaseUser))
                return BootstrapperResources.NoUserCaption;

            return null;
        }

        string ValidateDatabaseUserPassword()
        {
            // The SecureString is converted to plain text only to test it for emptiness.
            if (UseDatabaseAuthentication && String.IsNullOrEmpty(ServiceTier.DatabasePassword.ConvertToUnsecureString()))
                return BootstrapperResources.NoPasswordCaption;

            return null;
        }

        string ValidateDatabaseName()
        {
            if (String.IsNullOrEmpty(ServiceTier.DatabaseName))
                return BootstrapperResources.NoDatabaseCaption;

            return null;
        }

        string ValidateDatabaseServer()
        {
            // Only spaces are rejected; for example "my server" fails while "srv\inst" passes.
            if (ServiceTier.DatabaseServer.Contains(" "))
                return BootstrapperResources.NoSpacesInServerCaption;

            return null;
        }

        void UpdateDatabaseAuthenticationType()
        {
            if(ServiceTier.UseDatabaseAuthentication)
                WriteVariable("DatabaseSecurity", "SqlAuth");
            else
                WriteVariable("DatabaseSecurity", "Windows");
        }


        #endregion

        public string Error { get; private set; }

        /// <summary>
        /// Returns a message only for the five listed property names. Any other name, such as
        /// CreateNewDatabase, gets null, which counts as valid.
        /// </summary>
        public string this[string propertyName]
        {
            get
            {
                if (propertyName == "DatabaseServer")
                    return ValidateDatabaseServer();
                
                if (propertyName == "DatabaseName")
                    return ValidateDatabaseName();
                
                if (propertyName == "DatabaseUser")
                    return ValidateDatabaseUser();
                
                if (propertyName == "DatabasePassword")
                    return ValidateDatabaseUserPassword();
                
                if (propertyName == "UseDatabaseAuthentication")
                    return ValidateUseDatabaseAuthentication();

                return null;
            }
        }

        public override bool IsNextEnabled
        {
            get
            {
                // The && chain stops at the first validator that returns a message, so later
                // checks do not run once one fails.
                return
                    String.IsNullOrEmpty(ValidateDatabaseServer())
                        && String.IsNullOrEmpty(ValidateDatabaseName())
                        && String.IsNullOrEmpty(ValidateDatabaseUser())
                        && String.IsNullOrEmpty(ValidateDatabaseUserPassword())
                        && String.IsNullOrEmpty(ValidateUseDatabaseAuthentication());
            }
        }
    }
}
