/*
 * Holds the connection settings for a SQL-backed data source that accepts four DataSourceType
 * values, including a second set of server, database, timeout and credential settings prefixed
 * MultitenantApp. Each setting lives in a nullable SettingValue field. Its getter fills that field
 * with a default on first read, and its setter raises OnPropertyChanged only on change;
 * LoadDefaultValues writes the same defaults explicitly. The copy constructor and Clone(name)
 * duplicate every setting. ShouldImpersonate derives a yes/no decision from the service-tier flag,
 * the type and the authentication settings, and Equals and GetHashCode compare or hash the
 * settings one field at a time.
 */
using Telrirex.Services.Shared.Models;
using GartaDex;
using GartaDex.Attributes;
using System;
using System.Reflection;
using System.Runtime.Serialization;
using System.Text;

namespace Telrirex.Data.Shared.Nav
{
    /// <summary>
    /// The DataMember fields are what DataContract serialization reads and writes. That serializer
    /// does not run constructors, so fields absent from a stream stay null until a getter replaces
    /// them with its default.
    /// </summary>
    [DataContract]
    [Obfuscation(Exclude = true)]
    internal class NavSqlDataSourceInfo : NavRtcDataSourceInfo, IAuthenticationTypeInfo<NavSqlAuthenticationType>, IAuthenticationInfo
    {
        #region ServerSettingsNames

        /// <summary>
        /// Null means "not set yet". The assignment of string.Empty in the getter relies on an
        /// implicit conversion from string to SettingValue&lt;string&gt;.
        /// </summary>
        [DataMember] private SettingValue<string> myServer;
        [SerializeAttribute]
        [DefaultScope(SettingScope.Shared, SettingScope.User)]
        public SettingValue<string> Server
        {
            get
            {
                // Lazy default: reading the property never returns null, even after
                // deserialization or after null was assigned through the setter, because the next
                // read replaces null with an empty-string setting.
                if (myServer == null)
                    myServer = string.Empty;

                return myServer;
            }
            set
            {
                // The notification fires only when the != operator of SettingValue<string> reports
                // a difference, so assigning an equal value again raises no OnPropertyChanged
                // event.
                if (myServer != value)
                {
                    myServer = value;
                    OnPropertyChanged("Server");
                }
            }
        }

        [DataMember] private SettingValue<string> myDatabase;
        [SerializeAttribute]
        [DefaultScope(SettingScope.Shared, SettingScope.User)]
        public SettingValue<string> Database
        {
            get
            {
                if (myDatabase == null)
                    myDatabase = string.Empty;

                return myDatabase;
            }
            set
            {
                if (myDatabase != value)
                {
                    myDatabase = value;
                    OnPropertyChanged("Database");
                }
            }
        }

        /// <summary>
        /// Defaults to 300 on first read, the same value LoadDefaultValues assigns; keep the two in
        /// step when changing either.
        /// </summary>
        [DataMember] private SettingValue<int> myCommandTimeout;
        [SerializeAttribute]
        [DefaultScope(SettingScope.Shared, SettingScope.User)]
        public SettingValue<int> CommandTimeout
        {
            get
            {
                if (myCommandTimeout == null)
                    myCommandTimeout = 300;

                return myCommandTimeout;
            }
            set
            {
                if (myCommandTimeout != value)
                {
                    myCommandTimeout = value;
                    OnPropertyChanged("CommandTimeout");
                }
            }
        }

        /// <summary>
        /// Defaults to WindowsCurrentUser; ShouldImpersonate reads this value together with
        /// UserRoleType, the data source type and the service-tier flag.
        /// </summary>
        [DataMember] private SettingValue<NavSqlAuthenticationType> myAuthenticationType;
        [SerializeAttribute]
        [DefaultScope(SettingScope.Shared, SettingScope.User)]
        public SettingValue<NavSqlAuthenticationType> AuthenticationType
        {
            get
            {
                if (myAuthenticationType == null)
                    myAuthenticationType = NavSqlAuthenticationType.WindowsCurrentUser;

                return myAuthenticationType;
            }
            set
            {
                if (myAuthenticationType != value)
                {
                    myAuthenticationType = value;
                    OnPropertyChanged("AuthenticationType");
                }
            }
        }

        /// <summary>
        /// Also defaults to WindowsCurrentUser. Inside the service tier, this value being
        /// WindowsCurrentUser is enough on its own to make ShouldImpersonate return true.
        /// </summary>
        [DataMember] private SettingValue<NavSqlUserRoleType> myUserRoleType;
        [SerializeAttribute]
        [DefaultScope(SettingScope.Shared, SettingScope.User)]
        public SettingValue<NavSqlUserRoleType> UserRoleType
        {
            get
            {
                if (myUserRoleType == null)
                    myUserRoleType = NavSqlUserRoleType.WindowsCurrentUser;

                return myUserRoleType;
            }
            set
            {
                if (myUserRoleType != value)
                {
                    myUserRoleType = value;
                    OnPropertyChanged("UserRoleType");
                }
            }
        }

        /// <summary>
        /// Overridden only to attach the Encrypt and DefaultScope attributes; both accessors
        /// forward to the base property, so storage and change notification stay with the base
        /// class.
        /// </summary>
        [SerializeAttribute]
        [DefaultScope(SettingScope.Shared, SettingScope.User)]
        [Encrypt]
        public override SettingValue<string> UserId
        {
            get { return base.UserId; }
            set { base.UserId = value; }
        }

        [SerializeAttribute]
        [DefaultScope(SettingScope.Shared, SettingScope.User)]
        [Encrypt]
        public override SettingValue<string> Password
        {
            get { return base.Password; }
            set { base.Password = value; }
        }

        /// <summary>
        /// Unlike most settings here, NavUserId and NavPassword carry only the Shared default
        /// scope, and both are marked for encryption.
        /// </summary>
        [DataMember] private SettingValue<string> myNavUserId;
        [SerializeAttribute]
        [DefaultScope(SettingScope.Shared)]
        [Encrypt]
        public SettingValue<string> NavUserId
        {
            get
            {
                if (myNavUserId == null)
                    myNavUserId = string.Empty;

                return myNavUserId;
            }
            set
            {
                if (myNavUserId != value)
                {
                    myNavUserId = value;
                    OnPropertyChanged("NavUserId");
                }
            }
        }

        [DataMember] private SettingValue<string> myNavPassword;
        [SerializeAttribute]
        [DefaultScope(SettingScope.Shared)]
        [Encrypt]
        public SettingValue<string> NavPassword
        {
            get
            {
                if (myNavPassword == null)
                    myNavPassword = string.Empty;

                return myNavPassword;
            }
            set
            {
                if (myNavPassword != value)
                {
                    myNavPassword = value;
                    OnPropertyChanged("NavPassword");
                }
            }
        }

        /// <summary>
        /// The MultitenantApp settings mirror Server, Database, CommandTimeout and
        /// AuthenticationType with the same defaults. They add domain, user id and password
        /// settings, all three marked for encryption.
        /// </summary>
        [DataMember] private SettingValue<string> myMultitenantAppServer;
        [SerializeAttribute]
        [DefaultScope(SettingScope.Shared, SettingScope.User)]
        public SettingValue<string> MultitenantAppServer
        {
            get
            {
                if (myMultitenantAppServer == null)
                    myMultitenantAppServer = string.Empty;

                return myMultitenantAppServer;
            }
            set
            {
                if (myMultitenantAppServer != value)
                {
                    myMultitenantAppServer = value;
                    OnPropertyChanged("MultitenantAppServer");
                }
            }
        }

        [DataMember] private SettingValue<string> myMultitenantAppDatabase;
        [SerializeAttribute]
        [DefaultScope(SettingScope.Shared, SettingScope.User)]
        public SettingValue<string> MultitenantAppDatabase
        {
            get
            {
                if (myMultitenantAppDatabase == null)
                    myMultitenantAppDatabase = string.Empty;

                return myMultitenantAppDatabase;
            }
            set
            {
                if (myMultitenantAppDatabase != value)
                {
                    myMultitenantAppDatabase = value;
                    OnPropertyChanged("MultitenantAppDatabase");
                }
            }
        }

        /// <summary>
        /// Defaults to 300, the same as CommandTimeout, both here and in LoadDefaultValues.
        /// </summary>
        [DataMember] private SettingValue<int> myMultitenantAppCommandTimeout;
        [SerializeAttribute]
        [DefaultScope(SettingScope.Shared, SettingScope.User)]
        public SettingValue<int> MultitenantAppCommandTimeout
        {
            get
            {
                if (myMultitenantAppCommandTimeout == null)
                    myMultitenantAppCommandTimeout = 300;

                return myMultitenantAppCommandTimeout;
            }
            set
            {
                if (myMultitenantAppCommandTimeout != value)
                {
                    myMultitenantAppCommandTimeout = value;
                    OnPropertyChanged("MultitenantAppCommandTimeout");
                }
            }
        }

        [DataMember] private SettingValue<NavSqlAuthenticationType> myMultitenantAppAuthenticationType;
        [SerializeAttribute]
        [DefaultScope(SettingScope.Shared, SettingScope.User)]
        public SettingValue<NavSqlAuthenticationType> MultitenantAppAuthenticationType
        {
            get
            {
                if (myMultitenantAppAuthenticationType == null)
                    myMultitenantAppAuthenticationType = NavSqlAuthenticationType.WindowsCurrentUser;

                return myMultitenantAppAuthenticationType;
            }
            set
            {
                if (myMultitenantAppAuthenticationType != value)
                {
                    myMultitenantAppAuthenticationType = value;
                    OnPropertyChanged("MultitenantAppAuthenticationType");
                }
            }
        }

        [DataMember] private SettingValue<string> myMultitenantAppDomain;
        [SerializeAttribute]
        [DefaultScope(SettingScope.Shared, SettingScope.User)]
        [Encrypt]
        public SettingValue<string> MultitenantAppDomain
        {
            get
            {
                if (myMultitenantAppDomain == null)
                    myMultitenantAppDomain = string.Empty;

                return myMultitenantAppDomain;
            }
            set
            {
                if (myMultitenantAppDomain != value)
                {
                    myMultitenantAppDomain = value;
                    OnPropertyChanged("MultitenantAppDomain");
                }
            }
        }

        [DataMember] private SettingValue<string> myMultitenantAppUserId;
        [SerializeAttribute]
        [DefaultScope(SettingScope.Shared, SettingScope.User)]
        [Encrypt]
        public SettingValue<string> MultitenantAppUserId
        {
            get
            {
                if (myMultitenantAppUserId == null)
                    myMultitenantAppUserId = string.Empty;

                return myMultitenantAppUserId;
            }
            set
            {
                if (myMultitenantAppUserId != value)
                {
                    myMultitenantAppUserId = value;
                    OnPropertyChanged("MultitenantAppUserId");
                }
            }
        }

        [DataMember] private SettingValue<string> myMultitenantAppPassword;
        [SerializeAttribute]
        [DefaultScope(SettingScope.Shared, SettingScope.User)]
        [Encrypt]
        public SettingValue<string> MultitenantAppPassword
        {
            get
            {
                if (myMultitenantAppPassword == null)
                    myMultitenantAppPassword = string.Empty;

                return myMultitenantAppPassword;
            }
            set
            {
                if (myMultitenantAppPassword != value)
                {
                    myMultitenantAppPassword = value;
                    OnPropertyChanged("MultitenantAppPassword");
                }
            }
        }

        /// <summary>
        /// Empty by default and stored as free text rather than an enum, so no value is checked in
        /// this class.
        /// </summary>
        [DataMember] private SettingValue<string> myApplicationIntent;
        [SerializeAttribute]
        [DefaultScope(SettingScope.Shared, SettingScope.User)]
        public SettingValue<string> ApplicationIntent
        {
            get
            {
                if (myApplicationIntent == null)
                    myApplicationIntent = string.Empty;

                return myApplicationIntent;
            }
            set
            {
                if (myApplicationIntent != value)
                {
                    myApplicationIntent = value;
                    OnPropertyChanged("ApplicationIntent");
                }
            }
        }

        /// <summary>
        /// Off by default; Equals compares the wrapped bool, and LoadDefaultValues resets it to
        /// false.
        /// </summary>
        [DataMember] private SettingValue<bool> myUseNoLockHint;
        [SerializeAttribute]
        [DefaultScope(SettingScope.Shared, SettingScope.User)]
        public SettingValue<bool> UseNoLockHint
        {
            get
            {
                if (myUseNoLockHint == null)
                    myUseNoLockHint = false;

                return myUseNoLockHint;
            }
            set
            {
                if (myUseNoLockHint != value)
                {
                    myUseNoLockHint = value;
                    OnPropertyChanged("UseNoLockHint");
                }
            }
        }
        #endregion //ServerSettingsNames

        #region Properties
        /// <summary>
        /// Constant capability flags: every instance reports true, whatever its settings.
        /// </summary>
        public override bool SupportsSubQueries
        {
            get { return true; }
        }

        public override bool FlowFieldsAlwaysCalculated
        {
            get { return true; }
        }

        /// <summary>
        /// SQLite databases are created by Hedge, so the path is stored internal and
        /// cannot be shown to the user.
        /// </summary>
        public string SqlitePath
        {
            // The path has neither a DataMember nor a Serialize attribute, so DataContract
            // serialization does not write or restore it, and LoadDefaultValues does not reset it;
            // only the copy constructor carries it over.
            get;
            set;
        }
        #endregion //Properties

        /// <summary>
        /// The base constructor runs before the check below, so a rejected type throws only after
        /// base initialization. With no arguments beyond the name, isShared is false and the type
        /// is NavisionSql.
        /// </summary>
        public NavSqlDataSourceInfo(string name, bool isShared = false, DataSourceType type = DataSourceType.NavisionSql)
            : base(name, type, isShared)
        {
            // Only the four SQL types, single-tenant and multitenant of each family, are accepted;
            // any other DataSourceType raises ArgumentException.
            if (type != DataSourceType.NavisionSql && type != DataSourceType.NavisionSqlMultitenant
                && type != DataSourceType.BusinessCentralSql && type != DataSourceType.BusinessCentralSqlMultitenant)
            {
                throw new ArgumentException("Invalid data source type for a NavSqlDataSourceInfo.");
            }
        }

        /// <summary>
        /// Copies every setting through the property setters, so each assignment can raise
        /// OnPropertyChanged on the new object. Reading through copyFrom's getters means a null
        /// field on the source arrives as its default value.
        /// </summary>
        public NavSqlDataSourceInfo(string name, NavSqlDataSourceInfo copyFrom)
            : base(name, copyFrom)
        {
            // Clone is called on each source wrapper instead of assigning the wrapper itself.
            Server = copyFrom.Server.Clone();
            Database = copyFrom.Database.Clone();
            CommandTimeout = copyFrom.CommandTimeout.Clone();
            AuthenticationType = copyFrom.AuthenticationType.Clone();
            UserRoleType = copyFrom.UserRoleType.Clone();
            NavUserId = copyFrom.NavUserId.Clone();
            NavPassword = copyFrom.NavPassword.Clone();
            MultitenantAppServer = copyFrom.MultitenantAppServer.Clone();
            MultitenantAppDatabase = copyFrom.MultitenantAppDatabase.Clone();
            MultitenantAppCommandTimeout = copyFrom.MultitenantAppCommandTimeout.Clone();
            MultitenantAppAuthenticationType = copyFrom.MultitenantAppAuthenticationType.Clone();
            MultitenantAppDomain = copyFrom.MultitenantAppDomain.Clone();
            MultitenantAppUserId = copyFrom.MultitenantAppUserId.Clone();
            MultitenantAppPassword = copyFrom.MultitenantAppPassword.Clone();
            ApplicationIntent = copyFrom.ApplicationIntent.Clone();
            // SqlitePath is a plain string and is assigned as is.
            SqlitePath = copyFrom.SqlitePath;
            UseNoLockHint = copyFrom.UseNoLockHint.Clone();
        }

        /// <summary>
        /// Builds the object from a DataSourceSettings through the base constructor alone. Nothing
        /// in this body sets the setting fields, and this constructor makes no type check; any
        /// field still null falls back to its getter default when read.
        /// </summary>
        public NavSqlDataSourceInfo(DataSourceSettings settings)
            : base(settings)
        {
        }

        /// <summary>
        /// Creates a connectionInfo with the specified name. 
        /// </summary>
        /// <param name="name">The name of the new connectionInfo.</param>
        public override DataSourceInfo Clone(string name)
        {
            // Goes through the copy constructor, so the result is a NavSqlDataSourceInfo with the
            // given name and this object's settings.
            return new NavSqlDataSourceInfo(name, this);
        }

        /// <summary>
        /// The base defaults are applied first, then the settings declared in this class are
        /// overwritten.
        /// </summary>
        protected override void LoadDefaultValues()
        {
            base.LoadDefaultValues();

            // These values match the getters' lazy defaults: empty strings, 300 for both timeouts,
            // WindowsCurrentUser for both authentication types and the role type, and false for
            // the no-lock hint. SqlitePath is left untouched.
            Server = string.Empty;
            Database = string.Empty;
            CommandTimeout = 300;
            AuthenticationType = NavSqlAuthenticationType.WindowsCurrentUser;
            UserRoleType = NavSqlUserRoleType.WindowsCurrentUser;

            NavUserId = string.Empty;
            NavPassword = string.Empty;

            MultitenantAppServer = string.Empty;
            MultitenantAppDatabase = string.Empty;
            MultitenantAppCommandTimeout = 300;
            MultitenantAppAuthenticationType = NavSqlAuthenticationType.WindowsCurrentUser;
            MultitenantAppDomain = string.Empty;
            MultitenantAppUserId = string.Empty;
            MultitenantAppPassword = string.Empty;

            ApplicationIntent = string.Empty;
            UseNoLockHint = false;

        }

        /// <inheritdoc/>
        public override Encoding BinaryTextEncoding { get => Encoding.UTF8; }

        #region IAuthenticationTypeInfo Methods

        /// <inheritdoc/>
        public override bool ShouldImpersonate
        {
            // Traced as a table. In the service tier, UserRoleType WindowsCurrentUser gives true.
            // Failing that, a single-tenant type gives true when AuthenticationType is
            // WindowsCurrentUser, and a multitenant type gives true when either authentication
            // type is. Outside the service tier, only AuthenticationType WindowsOtherUser gives
            // true. Example: outside the service tier with AuthenticationType WindowsCurrentUser,
            // the result is false.
            get
            {
                if(IsRunningInServiceTier)
                {
                    // Checked first, so the type-specific checks below run only when the role type
                    // is something other than WindowsCurrentUser.
                    if ( UserRoleType.Value == NavSqlUserRoleType.WindowsCurrentUser)
                        return true;

                    if (Type == DataSourceType.NavisionSql || Type == DataSourceType.BusinessCentralSql)
                    {
                        if (AuthenticationType.Value == NavSqlAuthenticationType.WindowsCurrentUser)
                            return true;
                    }

                    // For the multitenant types, either connection using the current Windows user
                    // is enough; MultitenantAppAuthenticationType is read nowhere else in this
                    // property.
                    if ((Type == DataSourceType.NavisionSqlMultitenant || Type == DataSourceType.BusinessCentralSqlMultitenant)
                        && (AuthenticationType.Value == NavSqlAuthenticationType.WindowsCurrentUser
                            || MultitenantAppAuthenticationType.Value == NavSqlAuthenticationType.WindowsCurrentUser))
                    {
                        return true;
                    }
                }
                else
                {
                    // Outside the service tier, the role type, the data source type and the
                    // multitenant authentication type play no part.
                    if (AuthenticationType.Value == NavSqlAuthenticationType.WindowsOtherUser)
                        return true;
                }
                return false;
            }
        }

        #endregion

        #region Overrides of Object

        /// <inheritdoc/>
        public override bool Equals(object obj)
        {
            // If parameter is null, return false.
            if (obj == null)
                return false;

            // Requires an exact runtime type match, so an instance of a derived class never equals
            // a NavSqlDataSourceInfo even with identical settings, and the cast below cannot fail.
            if (GetType() != obj.GetType())
                return false;

            // Return true if the fields match.
            NavSqlDataSourceInfo p = (NavSqlDataSourceInfo)obj;
            // Base fields are compared before the settings declared here; the first mismatch
            // returns false.
            if (!base.Equals(p))
                return false;

            // Text settings other than the passwords are converted from SettingValue to string and
            // compared with IsEquivalentTo; GetHashCode hashes the same fields with a
            // case-insensitive comparer.
            if (!((string)Server).IsEquivalentTo(p.Server))
                return false;

            if (!((string)Database).IsEquivalentTo(p.Database))
                return false;

            // Numeric, enum and bool settings compare their wrapped Value, not the wrapper
            // instances.
            if (CommandTimeout.Value != p.CommandTimeout.Value)
                return false;

            if (AuthenticationType.Value != p.AuthenticationType.Value)
                return false;

            if (UserRoleType.Value != p.UserRoleType.Value)
                return false;

            // NavUserId uses IsEquivalentTo, but NavPassword just below uses string.Equals, which
            // is ordinal, so passwords "Secret" and "secret" make the two objects unequal.
            if (!((string)NavUserId).IsEquivalentTo(p.NavUserId))
                return false;

            //odd # of _ throws off the case-insensitivity,
            //when set to the exact same case, everything ok.
            if (!((string)NavPassword).Equals(p.NavPassword))
                return false;

            if (!((string)MultitenantAppServer).IsEquivalentTo(p.MultitenantAppServer))
                return false;

            if (!((string)MultitenantAppDatabase).IsEquivalentTo(p.MultitenantAppDatabase))
                return false;

            if (MultitenantAppCommandTimeout.Value != p.MultitenantAppCommandTimeout.Value)
                return false;

            if (MultitenantAppAuthenticationType.Value != p.MultitenantAppAuthenticationType.Value)
                return false;

            if (!((string)MultitenantAppDomain).IsEquivalentTo(p.MultitenantAppDomain))
                return false;

            if (!((string)MultitenantAppUserId).IsEquivalentTo(p.MultitenantAppUserId))
                return false;

            //odd # of _ throws off the case-insensitivity,
            //when set to the exact same case, everything ok.
            if (!((string)MultitenantAppPassword).Equals(p.MultitenantAppPassword))
                return false;

            // SqlitePath takes part in equality even though it is not a data member.
            if (!SqlitePath.IsEquivalentTo(p.SqlitePath))
                return false;

            // The last check; reaching the return below means every compared field matched.
            if (UseNoLockHint.Value != p.UseNoLockHint.Value)
                return false;

            return true;
        }

        /// <inheritdoc/>
        public override int GetHashCode()
        {
            // Combines the base hash with one hash per setting by XOR. Text settings other than
            // the passwords go through IgnoreCaseHash, so Server values "SRV" and "srv" contribute
            // the same number. The remaining settings use the GetHashCode of their SettingValue
            // wrapper.
            return base.GetHashCode() ^ IgnoreCaseHash(Server) ^ IgnoreCaseHash(Database) ^ CommandTimeout.Value.GetHashCode()
                ^ AuthenticationType.GetHashCode() ^ UserRoleType.GetHashCode() ^ IgnoreCaseHash(NavUserId) ^ NavPassword.GetHashCode()
                ^ IgnoreCaseHash(MultitenantAppServer) ^ IgnoreCaseHash(MultitenantAppDatabase) ^ MultitenantAppCommandTimeout.GetHashCode()
                ^ MultitenantAppAuthenticationType.GetHashCode() ^ IgnoreCaseHash(MultitenantAppDomain)
                ^ IgnoreCaseHash(MultitenantAppUserId) ^ MultitenantAppPassword.GetHashCode() ^ IgnoreCaseHash(SqlitePath)
                ^ UseNoLockHint.GetHashCode();
        }

        /// <summary>
        /// Receives SettingValue&lt;string&gt; arguments through their implicit conversion to
        /// string, and SqlitePath directly.
        /// </summary>
        private static int IgnoreCaseHash(string value)
        {
            // Null becomes the empty string, so an unset SqlitePath hashes like an empty one
            // instead of throwing; case folding follows the current culture.
            return StringComparer.CurrentCultureIgnoreCase.GetHashCode(value ?? string.Empty);
        }

        #endregion  //Overrides of Object
    }
}
