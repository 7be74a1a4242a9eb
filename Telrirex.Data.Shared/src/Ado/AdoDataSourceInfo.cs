/*
 * Keeps the settings of an ADO data source as SettingValue objects, each setter raising
 * OnPropertyChanged when the new setting compares unequal with != to the stored one. The
 * connection string setting is parsed on demand into a cached AdoConnectionString, and Provider,
 * ProviderConnectionString and the provider capability flags are read from that cache. Replacing
 * the connection string discards the cache. LoadDefaultValues gives each setting a starting value
 * after the base defaults. The copy constructor behind Clone assigns cloned settings through the
 * same setters, and Equals and GetHashCode build on the base class result.
 */
namespace Telrirex.Data.Shared.Ado
{
    using System;
    using System.Reflection;
    using Telrirex.Services.Shared.Models;
    using GartaDex;
    using GartaDex.Attributes;

    /// <summary>
    /// Settings of an ADO connection source: the connection string plus the provider's SQL dialect
    /// rules for quoting, LIKE escaping, date and boolean literals, and display options. The
    /// connection string is parsed lazily into ConnectionStringBuilder, and that cached parse is
    /// dropped whenever AdoConnectionString is replaced.
    /// </summary>
    [Obfuscation(Exclude = true)]
    internal class AdoDataSourceInfo : DataSourceInfo
    {
        /// <summary>
        /// Null until the getter creates an empty setting or a value is assigned. Because the
        /// getter never returns null, Equals, GetHashCode and the copy constructor can call members
        /// on the property without checking it first.
        /// </summary>
        private AdoConnectionStringSetting myAdoConnectionString;
        private SettingValue<string> myFriendlyGroupName;
        /// <summary>
        /// Like the other string setting fields, this one can stay null until first read, because
        /// its getter substitutes an empty-string setting. Code that reads the field directly,
        /// bypassing the property, can therefore still see null.
        /// </summary>
        private SettingValue<string> myQuotePrefix;
        private SettingValue<string> myQuoteSuffix;
        private SettingValue<string> myLikePercent;
        private SettingValue<string> myEscapePercentPrefix;
        private SettingValue<string> myEscapePercentSuffix;
        private SettingValue<string> myLikeUnderscore;
        private SettingValue<string> myEscapeUnderscorePrefix;
        private SettingValue<string> myEscapeUnderscoreSuffix;
        private SettingValue<string> myDatePrefix;
        private SettingValue<string> myDateSuffix;
        private SettingValue<string> myDBTrue;
        private SettingValue<string> myDBFalse;
        private SettingValue<string> myTrimFormatString;
        private SettingValue<string> myDateFormat;
        private SettingValue<SchemaObjectDisplayFormat> myFriendlyNameDisplayFormat;
        private SettingValue<bool> myTrimTrailingSpaces;
        private SettingValue<bool> myFriendlyNames;
        private SettingValue<bool> myCaseSensitiveSchema;
        /// <summary>
        /// Holds an int setting. GetHashCode folds it in through an (int) cast rather than by
        /// calling GetHashCode on the setting.
        /// </summary>
        private SettingValue<int> myCommandTimeout;
        private SettingValue<bool> myShowBinaryFieldsInDrilldown;
        /// <summary>
        /// Cache of the parsed connection string, where null means not parsed yet. Only the
        /// ConnectionStringBuilder getter fills it. Both the AdoConnectionString setter and the
        /// ConnectionStringBuilder setter can reset it.
        /// </summary>
        private AdoConnectionString myConnectionStringBuilder;
        private SettingValue<string> myUnicodeLiteralEscape;
        private SettingValue<bool> myUseNoLockHint;

        /// <summary>
        /// Scoped to both the shared and the user level and marked Encrypt. FriendlyNames,
        /// FriendlyGroupName and FriendlyNameDisplayFormat, by contrast, are shared only.
        /// </summary>
        [Serialize(SerializeMemberType.None)]
        [Encrypt]
        [DefaultScope(SettingScope.Shared, SettingScope.User)]
        public AdoConnectionStringSetting AdoConnectionString
        {
            get
            {
                // Lazily creates an empty setting, so callers never see null here even before
                // defaults are loaded.
                return myAdoConnectionString ?? (myAdoConnectionString = new AdoConnectionStringSetting());
            }
            set
            {
                // The change is raised before the field is stored, so a handler that reads the
                // property during the event still sees the old value.
                if (myAdoConnectionString != value)
                {
                    // Whether the event fires depends only on the != operator of the setting type.
                    // What counts as a different connection string is decided there, not in this
                    // class.
                    OnPropertyChanged(nameof(AdoConnectionString));
                }

                // Storing and clearing run on every assignment, even when no notification was
                // raised. Assigning an equal setting therefore still replaces the instance and
                // forces a fresh parse on the next read of ConnectionStringBuilder.
                myAdoConnectionString = value;
                // Clears the cached parse so the next read of ConnectionStringBuilder re-parses
                // the new string. Without this, Provider and ProviderConnectionString would keep
                // reflecting the old connection.
                ConnectionStringBuilder = null;
            }
        }

        [Serialize(SerializeMemberType.None)]
        [DefaultScope(SettingScope.Shared)]
        public SettingValue<bool> FriendlyNames
        {
            get
            {
                return myFriendlyNames;
            }

            set
            {
                if (myFriendlyNames != value)
                {
                    OnPropertyChanged(nameof(FriendlyNames));
                }

                // Stored unconditionally, so an equal but distinct setting object replaces the old
                // one without any notification. Every setter in this class except UseNoLockHint
                // behaves this way.
                myFriendlyNames = value;
            }
        }

        [Serialize(SerializeMemberType.None)]
        [DefaultScope(SettingScope.Shared)]
        public SettingValue<string> FriendlyGroupName
        {
            get
            {
                // The string settings all use this pattern: a null field becomes an empty-string
                // setting on first read, so Clone, Equals and GetHashCode can dereference them
                // without a null check.
                return myFriendlyGroupName ?? (myFriendlyGroupName = string.Empty);
            }

            set
            {
                if (myFriendlyGroupName != value)
                {
                    OnPropertyChanged(nameof(FriendlyGroupName));
                }

                myFriendlyGroupName = value;
            }
        }

        [Serialize(SerializeMemberType.None)]
        [DefaultScope(SettingScope.Shared)]
        public SettingValue<SchemaObjectDisplayFormat> FriendlyNameDisplayFormat
        {
            get
            {
                // Unlike the string settings, the bool, int and enum settings have no lazy
                // fallback. They depend on LoadDefaultValues or the copy constructor having
                // assigned them.
                return myFriendlyNameDisplayFormat;
            }

            set
            {
                if (myFriendlyNameDisplayFormat != value)
                {
                    OnPropertyChanged(nameof(FriendlyNameDisplayFormat));
                }

                myFriendlyNameDisplayFormat = value;
            }
        }

        /// <summary>
        /// TrimTrailingSpaces is the only virtual setting property, so a derived source can
        /// override how it is read or stored. The copy constructor, Equals and GetHashCode all go
        /// through the property, so they pick up any override.
        /// </summary>
        [Serialize(SerializeMemberType.None)]
        [DefaultScope(SettingScope.Shared, SettingScope.User)]
        public virtual SettingValue<bool> TrimTrailingSpaces
        {
            get
            {
                return myTrimTrailingSpaces;
            }

            set
            {
                if (myTrimTrailingSpaces != value)
                {
                    OnPropertyChanged(nameof(TrimTrailingSpaces));
                }

                myTrimTrailingSpaces = value;
            }
        }

        [Serialize(SerializeMemberType.None)]
        [DefaultScope(SettingScope.Shared, SettingScope.User)]
        public SettingValue<bool> CaseSensitiveSchema
        {
            get
            {
                return myCaseSensitiveSchema;
            }

            set
            {
                if (myCaseSensitiveSchema != value)
                {
                    OnPropertyChanged(nameof(CaseSensitiveSchema));
                }

                myCaseSensitiveSchema = value;
            }
        }

        /// <summary>
        /// Starts at 300 from LoadDefaultValues. Equals compares it with != and GetHashCode folds
        /// it in as a plain int.
        /// </summary>
        [Serialize(SerializeMemberType.None)]
        [DefaultScope(SettingScope.Shared, SettingScope.User)]
        public SettingValue<int> CommandTimeout
        {
            get
            {
                return myCommandTimeout;
            }

            set
            {
                if (myCommandTimeout != value)
                {
                    OnPropertyChanged(nameof(CommandTimeout));
                }

                myCommandTimeout = value;
            }
        }

        [Serialize(SerializeMemberType.None)]
        [DefaultScope(SettingScope.Shared, SettingScope.User)]
        public SettingValue<string> QuotePrefix
        {
            get
            {
                // The lazy fallback writes the field directly, so creating the empty setting on
                // first read raises no change notification. The empty string becomes a setting
                // through the implicit conversion from string.
                return myQuotePrefix ?? (myQuotePrefix = string.Empty);
            }

            set
            {
                if (myQuotePrefix != value)
                {
                    OnPropertyChanged(nameof(QuotePrefix));
                }

                myQuotePrefix = value;
            }
        }

        [Serialize(SerializeMemberType.None)]
        [DefaultScope(SettingScope.Shared, SettingScope.User)]
        public SettingValue<string> QuoteSuffix
        {
            get
            {
                return myQuoteSuffix ?? (myQuoteSuffix = string.Empty);
            }

            set
            {
                if (myQuoteSuffix != value)
                {
                    OnPropertyChanged(nameof(QuoteSuffix));
                }

                myQuoteSuffix = value;
            }
        }

        [Serialize(SerializeMemberType.None)]
        [DefaultScope(SettingScope.Shared, SettingScope.User)]
        public SettingValue<string> LikePercent
        {
            get
            {
                return myLikePercent ?? (myLikePercent = string.Empty);
            }

            set
            {
                if (myLikePercent != value)
                {
                    OnPropertyChanged(nameof(LikePercent));
                }

                myLikePercent = value;
            }
        }

        /// <summary>
        /// Percent escaping uses two separate settings, a prefix and a suffix. LoadDefaultValues
        /// sets both to empty, and Equals and GetHashCode each treat them as separate terms.
        /// </summary>
        [Serialize(SerializeMemberType.None)]
        [DefaultScope(SettingScope.Shared, SettingScope.User)]
        public SettingValue<string> EscapePercentPrefix
        {
            get
            {
                return myEscapePercentPrefix ?? (myEscapePercentPrefix = string.Empty);
            }

            set
            {
                if (myEscapePercentPrefix != value)
                {
                    OnPropertyChanged(nameof(EscapePercentPrefix));
                }

                myEscapePercentPrefix = value;
            }
        }

        [Serialize(SerializeMemberType.None)]
        [DefaultScope(SettingScope.Shared, SettingScope.User)]
        public SettingValue<string> EscapePercentSuffix
        {
            get
            {
                return myEscapePercentSuffix ?? (myEscapePercentSuffix = string.Empty);
            }

            set
            {
                if (myEscapePercentSuffix != value)
                {
                    OnPropertyChanged(nameof(EscapePercentSuffix));
                }

                myEscapePercentSuffix = value;
            }
        }

        [Serialize(SerializeMemberType.None)]
        [DefaultScope(SettingScope.Shared, SettingScope.User)]
        public SettingValue<string> LikeUnderscore
        {
            get
            {
                return myLikeUnderscore ?? (myLikeUnderscore = string.Empty);
            }

            set
            {
                if (myLikeUnderscore != value)
                {
                    OnPropertyChanged(nameof(LikeUnderscore));
                }

                myLikeUnderscore = value;
            }
        }

        /// <summary>
        /// Underscore escaping follows the same pattern as the percent pair, with its own prefix
        /// and suffix settings, each empty by default.
        /// </summary>
        [Serialize(SerializeMemberType.None)]
        [DefaultScope(SettingScope.Shared, SettingScope.User)]
        public SettingValue<string> EscapeUnderscorePrefix
        {
            get
            {
                return myEscapeUnderscorePrefix ?? (myEscapeUnderscorePrefix = string.Empty);
            }

            set
            {
                if (myEscapeUnderscorePrefix != value)
                {
                    OnPropertyChanged(nameof(EscapeUnderscorePrefix));
                }

                myEscapeUnderscorePrefix = value;
            }
        }

        [Serialize(SerializeMemberType.None)]
        [DefaultScope(SettingScope.Shared, SettingScope.User)]
        public SettingValue<string> EscapeUnderscoreSuffix
        {
            get
            {
                return myEscapeUnderscoreSuffix ?? (myEscapeUnderscoreSuffix = string.Empty);
            }

            set
            {
                if (myEscapeUnderscoreSuffix != value)
                {
                    OnPropertyChanged(nameof(EscapeUnderscoreSuffix));
                }

                myEscapeUnderscoreSuffix = value;
            }
        }

        /// <summary>
        /// DatePrefix and DateSuffix are independent settings that both start empty. Equals checks
        /// each one on its own.
        /// </summary>
        [Serialize(SerializeMemberType.None)]
        [DefaultScope(SettingScope.Shared, SettingScope.User)]
        public SettingValue<string> DatePrefix
        {
            get
            {
                return myDatePrefix ?? (myDatePrefix = string.Empty);
            }

            set
            {
                if (myDatePrefix != value)
                {
                    OnPropertyChanged(nameof(DatePrefix));
                }

                myDatePrefix = value;
            }
        }

        [Serialize(SerializeMemberType.None)]
        [DefaultScope(SettingScope.Shared, SettingScope.User)]
        public SettingValue<string> DateSuffix
        {
            get
            {
                return myDateSuffix ?? (myDateSuffix = string.Empty);
            }

            set
            {
                if (myDateSuffix != value)
                {
                    OnPropertyChanged(nameof(DateSuffix));
                }

                myDateSuffix = value;
            }
        }

        /// <summary>
        /// Paired with DBFalse. Both start as empty strings from LoadDefaultValues and are compared
        /// separately in Equals.
        /// </summary>
        [Serialize(SerializeMemberType.None)]
        [DefaultScope(SettingScope.Shared, SettingScope.User)]
        public SettingValue<string> DBTrue
        {
            get
            {
                return myDBTrue ?? (myDBTrue = string.Empty);
            }

            set
            {
                if (myDBTrue != value)
                {
                    OnPropertyChanged(nameof(DBTrue));
                }

                myDBTrue = value;
            }
        }

        [Serialize(SerializeMemberType.None)]
        [DefaultScope(SettingScope.Shared, SettingScope.User)]
        public SettingValue<string> DBFalse
        {
            get
            {
                return myDBFalse ?? (myDBFalse = string.Empty);
            }

            set
            {
                if (myDBFalse != value)
                {
                    OnPropertyChanged(nameof(DBFalse));
                }

                myDBFalse = value;
            }
        }

        [Serialize(SerializeMemberType.None)]
        [DefaultScope(SettingScope.Shared, SettingScope.User)]
        public SettingValue<string> TrimFormatString
        {
            get
            {
                return myTrimFormatString ?? (myTrimFormatString = string.Empty);
            }

            set
            {
                if (myTrimFormatString != value)
                {
                    OnPropertyChanged(nameof(TrimFormatString));
                }

                myTrimFormatString = value;
            }
        }

        [Serialize(SerializeMemberType.None)]
        [DefaultScope(SettingScope.Shared, SettingScope.User)]
        public SettingValue<string> DateFormat
        {
            get
            {
                return myDateFormat ?? (myDateFormat = string.Empty);
            }

            set
            {
                if (myDateFormat != value)
                {
                    OnPropertyChanged(nameof(DateFormat));
                }

                myDateFormat = value;
            }
        }

        /// <summary>
        /// A bool setting with no lazy fallback. It defaults to false and has to be assigned before
        /// Clone reads it from a source object.
        /// </summary>
        [Serialize(SerializeMemberType.None)]
        [DefaultScope(SettingScope.Shared, SettingScope.User)]
        public SettingValue<bool> ShowBinaryFieldsInDrilldown
        {
            get
            {
                return myShowBinaryFieldsInDrilldown;
            }

            set
            {
                if (myShowBinaryFieldsInDrilldown != value)
                {
                    OnPropertyChanged(nameof(ShowBinaryFieldsInDrilldown));
                }

                myShowBinaryFieldsInDrilldown = value;
            }
        }

        /// <summary>
        /// Starts empty and is compared with != in Equals, like the other string settings.
        /// </summary>
        [Serialize(SerializeMemberType.None)]
        [DefaultScope(SettingScope.Shared, SettingScope.User)]
        public SettingValue<string> UnicodeLiteralEscape
        {
            get
            {
                return myUnicodeLiteralEscape ?? (myUnicodeLiteralEscape = string.Empty);
            }

            set
            {
                if (myUnicodeLiteralEscape != value)
                {
                    OnPropertyChanged(nameof(UnicodeLiteralEscape));
                }

                myUnicodeLiteralEscape = value;
            }
        }

        [Serialize(SerializeMemberType.None)]
        [DefaultScope(SettingScope.Shared, SettingScope.User)]
        public SettingValue<bool> UseNoLockHint
        {
            get
            {
                // Returns null until LoadDefaultValues or the copy constructor assigns it. Equals
                // reads its Value, so both instances being compared need this setting assigned
                // first.
                return myUseNoLockHint;
            }

            set
            {
                // Unlike the other setters, this one stores the value only when it differs, and
                // raises the change after storing, so handlers see the new value.
                if (myUseNoLockHint != value)
                {
                    myUseNoLockHint = value;
                    OnPropertyChanged(nameof(UseNoLockHint));
                }
            }
        }

        /// <summary>
        /// Like UserPassword below, this is a plain auto-property rather than a setting. It raises
        /// no change notification, the copy constructor does not copy it, and Equals and
        /// GetHashCode ignore it.
        /// </summary>
        public string UserName { get; set; }

        public string UserPassword { get; set; }

        /// <summary>
        /// Reading this parses the connection string if needed, so it throws
        /// InvalidOperationException when the string is malformed.
        /// </summary>
        public string ProviderConnectionString => ConnectionStringBuilder.ToProviderSpecific();

        /// <summary>
        /// Also goes through ConnectionStringBuilder, so an invalid connection string surfaces here
        /// as InvalidOperationException.
        /// </summary>
        public DataProviders Provider => ConnectionStringBuilder.ProviderType;

        /// <summary>
        /// Reading Provider parses the connection string on first use, so this property can throw
        /// InvalidOperationException for a malformed string. For example, a FoxPro source gives
        /// false and an Access source gives true.
        /// </summary>
        public bool ProviderSupportsTrim
        {
            get
            {
                // Providers listed here report no trim support; every other provider, including
                // ones added later, defaults to true.
                switch (Provider)
                {
                    case DataProviders.Odbc:
                    case DataProviders.Oracle:
                    case DataProviders.FoxPro:
                        return false;
                    default:
                        return true;
                }
            }
        }

        /// <summary>
        /// FoxPro is not listed here, so a FoxPro source reports record count support even though
        /// it reports no trim support.
        /// </summary>
        public bool ProviderSupportsRecordCount
        {
            get
            {
                // Providers listed here report no record count; every other provider defaults to
                // true.
                switch (Provider)
                {
                    case DataProviders.Odbc:
                    case DataProviders.Oracle:
                        return false;
                    default:
                        return true;
                }
            }
        }

        /// <summary>
        /// Only Access reports no subquery support. The check also goes through the cached parse,
        /// so it throws the same InvalidOperationException on a malformed connection string.
        /// </summary>
        public override bool SupportsSubQueries => Provider != DataProviders.Access;

        /// <summary>
        /// Impersonation needs both conditions: the connection string must ask for Windows
        /// authentication and the code must be running in the service tier.
        /// </summary>
        public override bool ShouldImpersonate => global::Telrirex.Data.Shared.Ado.AdoConnectionString.ConnectionStringSpecifiesWindowsAuthentication((string)AdoConnectionString) && IsRunningInServiceTier;

        /// <summary>
        /// The setter stores whatever object it is given and does not compare it with
        /// AdoConnectionString. Assigning null makes the next read parse the connection string
        /// again.
        /// </summary>
        public AdoConnectionString ConnectionStringBuilder
        {
            get
            {
                // The parse is cached until AdoConnectionString is set again or this property is
                // assigned null.
                if (myConnectionStringBuilder == null)
                {
                    try
                    {
                        // The (string) cast turns the setting into the raw connection string. The
                        // field is assigned only after the constructor returns, so a failed parse
                        // leaves the cache null and every later read retries the parse.
                        myConnectionStringBuilder = new AdoConnectionString((string)AdoConnectionString);
                    }
                    catch (ArgumentException exception)
                    {
                        // An ArgumentException from parsing is rewrapped, so callers only have to
                        // handle InvalidOperationException for a bad connection string. The
                        // original error is kept as the inner exception.
                        throw new InvalidOperationException("The connection string is invalid.", exception);
                    }
                }

                // Provider and ProviderConnectionString both read this same cached instance, so
                // they stay consistent with each other until the cache is reset.
                return myConnectionStringBuilder;
            }

            set
            {
                myConnectionStringBuilder = value;
            }
        }

        /// <summary>
        /// Public entry point that always creates a source of type Universal. isShared defaults to
        /// false.
        /// </summary>
        public AdoDataSourceInfo(string name, bool isShared = false)
            : base(name, DataSourceType.Universal, isShared)
        {
        }

        /// <summary>
        /// Passes the stored settings straight to the base constructor and adds nothing of its own.
        /// </summary>
        public AdoDataSourceInfo(DataSourceSettings settings)
            : base(settings)
        {
        }

        /// <summary>
        /// Protected so a derived source can pick its own DataSourceType instead of Universal.
        /// </summary>
        protected AdoDataSourceInfo(string name, DataSourceType type, bool isShared)
            : base(name, type, isShared)
        {
        }

        /// <summary>
        /// Copy constructor behind Clone. Each setting is cloned rather than shared, so editing the
        /// copy leaves the source unchanged. Assigning through the setters raises change
        /// notifications on the new instance.
        /// </summary>
        protected AdoDataSourceInfo(string name, AdoDataSourceInfo copyFrom)
            : base(name, copyFrom)
        {
            // Assigning the connection string also clears the cached parse, so the copy parses its
            // own string on first use.
            this.AdoConnectionString = (AdoConnectionStringSetting)copyFrom.AdoConnectionString.Clone();
            // The bool, int and enum settings have no lazy fallback. copyFrom must therefore have
            // them assigned, normally by LoadDefaultValues, or the Clone call on them throws
            // NullReferenceException.
            FriendlyNames = copyFrom.FriendlyNames.Clone();
            // Reading a string setting on copyFrom goes through its lazy getter. Copying can
            // therefore create empty settings on the source object as a side effect.
            FriendlyGroupName = copyFrom.FriendlyGroupName.Clone();
            FriendlyNameDisplayFormat = copyFrom.FriendlyNameDisplayFormat.Clone();
            TrimTrailingSpaces = copyFrom.TrimTrailingSpaces.Clone();
            CaseSensitiveSchema = copyFrom.CaseSensitiveSchema.Clone();
            // BlankFilterMatchesNull belongs to the base class but is copied here as well, and
            // Equals and GetHashCode include it too.
            BlankFilterMatchesNull = copyFrom.BlankFilterMatchesNull.Clone();
            CommandTimeout = copyFrom.CommandTimeout.Clone();
            QuotePrefix = copyFrom.QuotePrefix.Clone();
            QuoteSuffix = copyFrom.QuoteSuffix.Clone();
            LikePercent = copyFrom.LikePercent.Clone();
            EscapePercentPrefix = copyFrom.EscapePercentPrefix.Clone();
            EscapePercentSuffix = copyFrom.EscapePercentSuffix.Clone();
            LikeUnderscore = copyFrom.LikeUnderscore.Clone();
            EscapeUnderscorePrefix = copyFrom.EscapeUnderscorePrefix.Clone();
            EscapeUnderscoreSuffix = copyFrom.EscapeUnderscoreSuffix.Clone();
            DatePrefix = copyFrom.DatePrefix.Clone();
            DateSuffix = copyFrom.DateSuffix.Clone();
            DBTrue = copyFrom.DBTrue.Clone();
            DBFalse = copyFrom.DBFalse.Clone();
            TrimFormatString = copyFrom.TrimFormatString.Clone();
            DateFormat = copyFrom.DateFormat.Clone();
            ShowBinaryFieldsInDrilldown = copyFrom.ShowBinaryFieldsInDrilldown.Clone();
            UnicodeLiteralEscape = copyFrom.UnicodeLiteralEscape.Clone();
            // UseNoLockHint goes through its store-only-when-different setter. The copy gets the
            // cloned object only if != reports a difference from what the new instance already
            // holds; otherwise the existing object is kept.
            UseNoLockHint = copyFrom.UseNoLockHint.Clone();
        }

        public override DataSourceInfo Clone()
        {
            // A clone keeps the same name; use the overload to give the copy a different name.
            return Clone(Name);
        }

        public override DataSourceInfo Clone(string name)
        {
            // The copy is always a plain AdoDataSourceInfo. A derived type has to override this
            // method to keep its own type in the copy, since Equals requires an exact type match.
            return new AdoDataSourceInfo(name, this);
        }

        /// <summary>
        /// Every assignment below goes through the setters, so loading defaults raises a change
        /// notification for each setting whose current value differs from its default.
        /// </summary>
        protected override void LoadDefaultValues()
        {
            // Base defaults come first, then this class's settings overwrite their own.
            base.LoadDefaultValues();

            // Replacing the connection string here also clears any cached parse.
            AdoConnectionString = new AdoConnectionStringSetting();
            // These assignments rely on implicit conversions from bool, string, int and the enum
            // to the matching SettingValue type.
            FriendlyNames = false;
            FriendlyGroupName = string.Empty;
            FriendlyNameDisplayFormat = SchemaObjectDisplayFormat.Name;
            TrimTrailingSpaces = false;
            CaseSensitiveSchema = false;
            // Default command timeout of 300. For example, a query that runs longer than 300 is
            // cut off unless the setting is changed.
            CommandTimeout = 300;
            QuotePrefix = string.Empty;
            QuoteSuffix = string.Empty;
            LikePercent = string.Empty;
            EscapePercentPrefix = string.Empty;
            EscapePercentSuffix = string.Empty;
            LikeUnderscore = string.Empty;
            EscapeUnderscorePrefix = string.Empty;
            EscapeUnderscoreSuffix = string.Empty;
            DatePrefix = string.Empty;
            DateSuffix = string.Empty;
            DBTrue = string.Empty;
            DBFalse = string.Empty;
            TrimFormatString = string.Empty;
            DateFormat = string.Empty;
            ShowBinaryFieldsInDrilldown = false;
            UnicodeLiteralEscape = string.Empty;
            // Because of its compare-first setter, this default is not stored when the current
            // setting already compares equal to false, so the existing setting object is kept.
            UseNoLockHint = false;
        }

        /// <summary>
        /// The checks run in a fixed order and return false at the first mismatch. The result is
        /// true only when every check passes.
        /// </summary>
        public override bool Equals(object obj)
        {
            // Exact type match is required, so an instance never equals an instance of a derived
            // type, even when all shared settings match.
            if (obj == null || this.GetType() != obj.GetType())
            {
                // Null and any other runtime type, including a derived type, end here.
                return false;
            }

            // This cast cannot fail, because the check above has already proved that obj has
            // exactly this runtime type.
            var that = (AdoDataSourceInfo)obj;
            // Base settings are compared first; any mismatch there stops the comparison.
            if (!base.Equals(that))
            {
                return false;
            }

            // AdoConnectionString and FriendlyGroupName are compared with Equals, and the rest
            // with the setting's != operator. Both of these getters return a non-null setting, so
            // calling Equals on them is always possible.
            if (!this.AdoConnectionString.Equals(that.AdoConnectionString))
            {
                return false;
            }

            // Bool, int and enum settings have no lazy getter, so these comparisons see whatever
            // LoadDefaultValues, the copy constructor or a setter stored.
            if (this.FriendlyNames != that.FriendlyNames)
            {
                return false;
            }

            if (!this.FriendlyGroupName.Equals(that.FriendlyGroupName))
            {
                return false;
            }

            if (this.FriendlyNameDisplayFormat != that.FriendlyNameDisplayFormat)
            {
                return false;
            }

            if (this.TrimTrailingSpaces != that.TrimTrailingSpaces)
            {
                return false;
            }

            if (this.CaseSensitiveSchema != that.CaseSensitiveSchema)
            {
                return false;
            }

            if (this.BlankFilterMatchesNull != that.BlankFilterMatchesNull)
            {
                return false;
            }

            if (this.CommandTimeout != that.CommandTimeout)
            {
                return false;
            }

            if (this.QuotePrefix != that.QuotePrefix)
            {
                return false;
            }

            if (this.QuoteSuffix != that.QuoteSuffix)
            {
                return false;
            }

            if (this.LikePercent != that.LikePercent)
            {
                return false;
            }

            // The order of these checks only decides which mismatch ends the method first. It does
            // not change the result.
            if (this.EscapeUnderscorePrefix != that.EscapeUnderscorePrefix)
            {
                return false;
            }

            if (this.EscapeUnderscoreSuffix != that.EscapeUnderscoreSuffix)
            {
                return false;
            }

            if (this.LikeUnderscore != that.LikeUnderscore)
            {
                return false;
            }

            if (this.EscapePercentPrefix != that.EscapePercentPrefix)
            {
                return false;
            }

            if (this.EscapePercentSuffix != that.EscapePercentSuffix)
            {
                return false;
            }

            if (this.DatePrefix != that.DatePrefix)
            {
                return false;
            }

            if (this.DateSuffix != that.DateSuffix)
            {
                return false;
            }

            if (this.DBTrue != that.DBTrue)
            {
                return false;
            }

            if (this.DBFalse != that.DBFalse)
            {
                return false;
            }

            if (this.TrimFormatString != that.TrimFormatString)
            {
                return false;
            }

            if (this.DateFormat != that.DateFormat)
            {
                return false;
            }

            if (this.TrimFormatString != that.TrimFormatString)
            {
                return false;
            }

            if (this.ShowBinaryFieldsInDrilldown != that.ShowBinaryFieldsInDrilldown)
            {
                return false;
            }

            if (this.UnicodeLiteralEscape != that.UnicodeLiteralEscape)
            {
                return false;
            }

            // This setting is compared by its Value, while the others use the setting's own
            // equality operator.
            if (this.UseNoLockHint.Value != that.UseNoLockHint.Value)
            {
                return false;
            }

            // Reached only when the exact type check, the base comparison and every setting check
            // have all passed.
            return true;
        }

        /// <summary>
        /// XOR is order-independent, so the order of terms here need not follow Equals, and the
        /// leading 0 changes nothing because 0 ^ x is x. For example, with CommandTimeout at 300
        /// its term is 300. Changing it to 301 alters only the lowest bit of that term, so the
        /// resulting hash also differs only in that bit.
        /// </summary>
        public override int GetHashCode()
        {
            // Combines every compared setting with XOR. Any new setting added to Equals must also
            // be added here, or equal objects could hash differently.
            return
                (0 ^ base.GetHashCode()
            ^ this.AdoConnectionString.GetHashCode()
            ^ this.FriendlyNames.GetHashCode()
            ^ this.FriendlyGroupName.GetHashCode()
            ^ this.FriendlyNameDisplayFormat.GetHashCode()
            ^ this.TrimTrailingSpaces.GetHashCode()
            ^ this.CaseSensitiveSchema.GetHashCode()
            ^ this.BlankFilterMatchesNull.GetHashCode()
            ^ (int)this.CommandTimeout
            ^ this.QuotePrefix.GetHashCode()
            ^ this.QuoteSuffix.GetHashCode()
            ^ this.LikePercent.GetHashCode()
            ^ this.EscapePercentPrefix.GetHashCode()
            ^ this.EscapePercentSuffix.GetHashCode()
            ^ this.EscapeUnderscorePrefix.GetHashCode()
            ^ this.EscapeUnderscoreSuffix.GetHashCode()
            ^ this.DatePrefix.GetHashCode()
            ^ this.DBTrue.GetHashCode()
            ^ this.DBFalse.GetHashCode()
            ^ this.TrimFormatString.GetHashCode()
            ^ this.DateFormat.GetHashCode()
            ^ this.LikeUnderscore.GetHashCode()
            ^ this.UnicodeLiteralEscape.GetHashCode()
            ^ this.UseNoLockHint.GetHashCode());
        }
    }
}
