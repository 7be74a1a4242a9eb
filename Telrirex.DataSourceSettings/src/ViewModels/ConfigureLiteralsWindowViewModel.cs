/*
 * Lets a view edit fifteen literal settings of an ADO data source, each paired with a flag that
 * says whether the provider's own default is used. The constructor calls LoadLiterals.
 * LoadLiterals builds a temporary data source from a copy of the settings with the literals set to
 * null, keeps that source's schema literals as the defaults, and fills each flag and value from
 * the stored settings. Turning a flag on copies the matching default into the editable value.
 * SaveLiterals writes each value back, or an empty string where the flag is on, and then raises
 * CloseRequested.
 */
namespace Telrirex.DataSourceSettings.ViewModels
{
    using System;
    using System.Reflection;

    using Telrirex.Data;
    using Telrirex.Data.Ado;
    using Telrirex.Data.Shared.Ado;
    using GartaDex;

    /// <summary>
    /// The ConfigureLiteralsWindowViewModel.
    /// </summary>
    [Obfuscation(Exclude = true)]
    class ConfigureLiteralsWindowViewModel : ViewModelBase
    {
        #region Properties

        /// <summary>
        /// Backing field that starts false, so the first time LoadLiterals sets it to true it
        /// counts as a change and the default is copied.
        /// </summary>
        bool myUseDefaultDateFormat;
        
        /// <summary>
        /// When switched on and the defaults are loaded, this replaces DateFormat with the provider
        /// default, so the editor shows the value that an empty stored setting stands for.
        /// Switching it off keeps whatever DateFormat holds. Before LoadLiterals has set
        /// DefaultLiterals, nothing is copied.
        /// </summary>
        public bool UseDefaultDateFormat
        {
            get { return this.myUseDefaultDateFormat; }

            set
            {
                if (this.myUseDefaultDateFormat != value)
                {
                    this.myUseDefaultDateFormat = value;

                    // The flag's notification goes out before the copied value's, so a listener
                    // sees UseDefaultDateFormat change first and DateFormat second.
                    OnPropertyChanged("UseDefaultDateFormat");

                    if (this.myUseDefaultDateFormat && DefaultLiterals != null)
                    {
                        this.DateFormat = DefaultLiterals.DateFormat;
                    }
                }
            }
        }

        bool myUseDefaultDatePrefix;

        public bool UseDefaultDatePrefix
        {
            get { return this.myUseDefaultDatePrefix; }

            set
            {
                if (this.myUseDefaultDatePrefix != value)
                {
                    this.myUseDefaultDatePrefix = value;

                    OnPropertyChanged("UseDefaultDatePrefix");

                    if (this.myUseDefaultDatePrefix && DefaultLiterals != null)
                    {
                        this.DatePrefix = DefaultLiterals.DatePrefix;
                    }
                }
            }
        }

        bool myUseDefaultDateSuffix;
        
        public bool UseDefaultDateSuffix
        {
            get { return this.myUseDefaultDateSuffix; }

            set
            {
                if (this.myUseDefaultDateSuffix != value)
                {
                    this.myUseDefaultDateSuffix = value;

                    OnPropertyChanged("UseDefaultDateSuffix");

                    if (this.myUseDefaultDateSuffix && DefaultLiterals != null)
                    {
                        this.DateSuffix = DefaultLiterals.DateSuffix;
                    }
                }
            }
        }

        bool myUseDefaultDbFalse;

        /// <summary>
        /// Same pattern as UseDefaultDateFormat; here the default is read from DBFalse on the
        /// defaults object, and SaveLiterals writes to DBFalse on the settings.
        /// </summary>
        public bool UseDefaultDbFalse
        {
            get { return this.myUseDefaultDbFalse; }

            set
            {
                if (this.myUseDefaultDbFalse != value)
                {
                    this.myUseDefaultDbFalse = value;

                    OnPropertyChanged("UseDefaultDbFalse");

                    if (this.myUseDefaultDbFalse && DefaultLiterals != null)
                    {
                        this.DbFalse = DefaultLiterals.DBFalse;
                    }
                }
            }
        }

        bool myUseDefaultDbTrue;

        public bool UseDefaultDbTrue
        {
            get { return this.myUseDefaultDbTrue; }

            set
            {
                if (this.myUseDefaultDbTrue != value)
                {
                    this.myUseDefaultDbTrue = value;

                    OnPropertyChanged("UseDefaultDbTrue");

                    if (this.myUseDefaultDbTrue && DefaultLiterals != null)
                    {
                        this.DbTrue = DefaultLiterals.DBTrue;
                    }
                }
            }
        }

        bool myUseDefaultEscapePercentPrefix;

        public bool UseDefaultEscapePercentPrefix
        {
            get { return this.myUseDefaultEscapePercentPrefix; }

            set
            {
                if (this.myUseDefaultEscapePercentPrefix != value)
                {
                    this.myUseDefaultEscapePercentPrefix = value;

                    OnPropertyChanged("UseDefaultEscapePercentPrefix");

                    if (this.myUseDefaultEscapePercentPrefix && DefaultLiterals != null)
                    {
                        this.EscapePercentPrefix = DefaultLiterals.EscapePercentPrefix;
                    }
                }
            }
        }

        bool myUseDefaultEscapePercentSuffix;

        public bool UseDefaultEscapePercentSuffix
        {
            get { return this.myUseDefaultEscapePercentSuffix; }

            set
            {
                if (this.myUseDefaultEscapePercentSuffix != value)
                {
                    this.myUseDefaultEscapePercentSuffix = value;

                    OnPropertyChanged("UseDefaultEscapePercentSuffix");

                    if (this.myUseDefaultEscapePercentSuffix && DefaultLiterals != null)
                    {
                        this.EscapePercentSuffix = DefaultLiterals.EscapePercentSuffix;
                    }
                }
            }
        }

        bool myUseDefaultEscapeUnderscorePrefix;

        public bool UseDefaultEscapeUnderscorePrefix
        {
            get { return this.myUseDefaultEscapeUnderscorePrefix; }

            set
            {
                if (this.myUseDefaultEscapeUnderscorePrefix != value)
                {
                    this.myUseDefaultEscapeUnderscorePrefix = value;

                    OnPropertyChanged("UseDefaultEscapeUnderscorePrefix");

                    if (this.myUseDefaultEscapeUnderscorePrefix && DefaultLiterals != null)
                    {
                        this.EscapeUnderscorePrefix = DefaultLiterals.EscapeUnderscorePrefix;
                    }
                }
            }
        }

        bool myUseDefaultEscapeUnderscoreSuffix;

        public bool UseDefaultEscapeUnderscoreSuffix
        {
            get { return this.myUseDefaultEscapeUnderscoreSuffix; }

            set
            {
                if (this.myUseDefaultEscapeUnderscoreSuffix != value)
                {
                    this.myUseDefaultEscapeUnderscoreSuffix = value;

                    OnPropertyChanged("UseDefaultEscapeUnderscoreSuffix");

                    if (this.myUseDefaultEscapeUnderscoreSuffix && DefaultLiterals != null)
                    {
                        this.EscapeUnderscoreSuffix = DefaultLiterals.EscapeUnderscoreSuffix;
                    }
                }
            }
        }

        bool myUseDefaultLikePercent;

        public bool UseDefaultLikePercent
        {
            get { return this.myUseDefaultLikePercent; }

            set
            {
                if (this.myUseDefaultLikePercent != value)
                {
                    this.myUseDefaultLikePercent = value;

                    OnPropertyChanged("UseDefaultLikePercent");

                    if (this.myUseDefaultLikePercent && DefaultLiterals != null)
                    {
                        this.LikePercent = DefaultLiterals.LikePercent;
                    }
                }
            }
        }

        bool myUseDefaultLikeUnderscore;

        public bool UseDefaultLikeUnderscore
        {
            get { return this.myUseDefaultLikeUnderscore; }

            set
            {
                if (this.myUseDefaultLikeUnderscore != value)
                {
                    this.myUseDefaultLikeUnderscore = value;

                    OnPropertyChanged("UseDefaultLikeUnderscore");

                    if (this.myUseDefaultLikeUnderscore && DefaultLiterals != null)
                    {
                        this.LikeUnderscore = DefaultLiterals.LikeUnderscore;
                    }
                }
            }
        }

        bool myUseDefaultQuotePrefix;

        public bool UseDefaultQuotePrefix
        {
            get { return this.myUseDefaultQuotePrefix; }

            set
            {
                if (this.myUseDefaultQuotePrefix != value)
                {
                    this.myUseDefaultQuotePrefix = value;

                    OnPropertyChanged("UseDefaultQuotePrefix");

                    if (this.myUseDefaultQuotePrefix && DefaultLiterals != null)
                    {
                        this.QuotePrefix = DefaultLiterals.QuotePrefix;
                    }
                }
            }
        }

        bool myUseDefaultQuoteSuffix;

        public bool UseDefaultQuoteSuffix
        {
            get { return this.myUseDefaultQuoteSuffix; }

            set
            {
                if (this.myUseDefaultQuoteSuffix != value)
                {
                    this.myUseDefaultQuoteSuffix = value;

                    OnPropertyChanged("UseDefaultQuoteSuffix");

                    if (this.myUseDefaultQuoteSuffix && DefaultLiterals != null)
                    {
                        this.QuoteSuffix = DefaultLiterals.QuoteSuffix;
                    }
                }
            }
        }

        /// <summary>
        /// Read straight from the settings on every get, and no change notification is ever raised
        /// for it here.
        /// </summary>
        public bool SupportsTrimFormatString
        {
            get { return DataSourceInfo.ProviderSupportsTrim; }

        }

        bool myUseDefaultTrimFormatString;

        /// <summary>
        /// Loaded only when the provider supports trim; otherwise it stays false and
        /// TrimFormatString stays null unless the view sets them.
        /// </summary>
        public bool UseDefaultTrimFormatString
        {
            get { return this.myUseDefaultTrimFormatString; }

            set
            {
                if (this.myUseDefaultTrimFormatString != value)
                {
                    this.myUseDefaultTrimFormatString = value;

                    OnPropertyChanged("UseDefaultTrimFormatString");

                    if (this.myUseDefaultTrimFormatString && DefaultLiterals != null)
                    {
                        this.TrimFormatString = DefaultLiterals.TrimFormatString;
                    }
                }
            }
        }

        bool myUseDefaultUnicodeLiteralEscape;

        public bool UseDefaultUnicodeLiteralEscape
        {
            get { return this.myUseDefaultUnicodeLiteralEscape; }

            set
            {
                if (this.myUseDefaultUnicodeLiteralEscape != value)
                {
                    this.myUseDefaultUnicodeLiteralEscape = value;

                    OnPropertyChanged("UseDefaultUnicodeLiteralEscape");

                    if (this.myUseDefaultUnicodeLiteralEscape && DefaultLiterals != null)
                    {
                        this.UnicodeLiteralEscape = DefaultLiterals.UnicodeLiteralEscape;
                    }
                }
            }
        }

        /// <summary>
        /// The string setters compare with ordinal string equality, so assigning an identical value
        /// raises no PropertyChanged, while null and empty count as different values.
        /// </summary>
        string myDateFormat;

        public string DateFormat
        {
            get { return this.myDateFormat; }

            set
            {
                if (this.myDateFormat != value)
                {
                    this.myDateFormat = value;

                    OnPropertyChanged("DateFormat");
                }
            }
        }

        string myDatePrefix;

        public string DatePrefix
        {
            get { return this.myDatePrefix; }

            set
            {
                if (this.myDatePrefix != value)
                {
                    this.myDatePrefix = value;

                    OnPropertyChanged("DatePrefix");
                }
            }
        }

        string myDateSuffix;

        public string DateSuffix
        {
            get { return this.myDateSuffix; }

            set
            {
                if (this.myDateSuffix != value)
                {
                    this.myDateSuffix = value;

                    OnPropertyChanged("DateSuffix");
                }
            }
        }

        string myDbFalse;

        public string DbFalse
        {
            get { return this.myDbFalse; }

            set
            {
                if (this.myDbFalse != value)
                {
                    this.myDbFalse = value;

                    OnPropertyChanged("DbFalse");
                }
            }
        }

        string myDbTrue;

        public string DbTrue
        {
            get { return this.myDbTrue; }

            set
            {
                if (this.myDbTrue != value)
                {
                    this.myDbTrue = value;

                    OnPropertyChanged("DbTrue");
                }
            }
        }
        
        string myEscapePercentPrefix;

        public string EscapePercentPrefix
        {
            get { return this.myEscapePercentPrefix; }

            set
            {
                if (this.myEscapePercentPrefix != value)
                {
                    this.myEscapePercentPrefix = value;

                    OnPropertyChanged("EscapePercentPrefix");
                }
            }
        }

        string myEscapePercentSuffix;

        public string EscapePercentSuffix
        {
            get { return this.myEscapePercentSuffix; }

            set
            {
                if (this.myEscapePercentSuffix != value)
                {
                    this.myEscapePercentSuffix = value;

                    OnPropertyChanged("EscapePercentSuffix");
                }
            }
        }

        string myEscapeUnderscorePrefix;

        public string EscapeUnderscorePrefix
        {
            get { return this.myEscapeUnderscorePrefix; }

            set
            {
                if (this.myEscapeUnderscorePrefix != value)
                {
                    this.myEscapeUnderscorePrefix = value;

                    OnPropertyChanged("EscapeUnderscorePrefix");
                }
            }
        }

        string myEscapeUnderscoreSuffix;

        public string EscapeUnderscoreSuffix
        {
            get { return this.myEscapeUnderscoreSuffix; }

            set
            {
                if (this.myEscapeUnderscoreSuffix != value)
                {
                    this.myEscapeUnderscoreSuffix = value;

                    OnPropertyChanged("EscapeUnderscoreSuffix");
                }
            }
        }

        string myLikePercent;

        public string LikePercent
        {
            get { return this.myLikePercent; }

            set
            {
                if (this.myLikePercent != value)
                {
                    this.myLikePercent = value;

                    OnPropertyChanged("LikePercent");
                }
            }
        }

        string myLikeUnderscore;

        public string LikeUnderscore
        {
            get { return this.myLikeUnderscore; }

            set
            {
                if (this.myLikeUnderscore != value)
                {
                    this.myLikeUnderscore = value;

                    OnPropertyChanged("LikeUnderscore");
                }
            }
        }

        string myQuotePrefix;

        public string QuotePrefix
        {
            get { return this.myQuotePrefix; }

            set
            {
                if (this.myQuotePrefix != value)
                {
                    this.myQuotePrefix = value;

                    OnPropertyChanged("QuotePrefix");
                }
            }
        }

        string myQuoteSuffix;

        public string QuoteSuffix
        {
            get { return this.myQuoteSuffix; }

            set
            {
                if (this.myQuoteSuffix != value)
                {
                    this.myQuoteSuffix = value;

                    OnPropertyChanged("QuoteSuffix");
                }
            }
        }

        string myTrimFormatString;

        public string TrimFormatString
        {
            get { return this.myTrimFormatString; }

            set
            {
                if (this.myTrimFormatString != value)
                {
                    this.myTrimFormatString = value;

                    OnPropertyChanged("TrimFormatString");
                }
            }
        }

        string myUnicodeLiteralEscape;

        public string UnicodeLiteralEscape
        {
            get { return this.myUnicodeLiteralEscape; }

            set
            {
                if (this.myUnicodeLiteralEscape != value)
                {
                    this.myUnicodeLiteralEscape = value;

                    OnPropertyChanged("UnicodeLiteralEscape");
                }
            }
        }

        /// <summary>
        /// Gets the SaveLiteralsCommand.
        /// </summary>
        public Command SaveLiteralsCommand
        {
            // Created on the first get and cached in mySaveLiteralsCommand, so every get returns
            // the same command, which runs SaveLiterals.
            get { return mySaveLiteralsCommand ?? (mySaveLiteralsCommand = new Command(SaveLiterals)); }

        }
        /// <summary>
        /// The settings object the caller passed in; LoadLiterals reads from it and SaveLiterals
        /// writes into it, so saved changes land directly in the caller's object.
        /// </summary>
        private AdoDataSourceInfo DataSourceInfo { get; set; }

        /// <summary>
        /// The provider's literals as reported by the temporary data source in LoadLiterals; it is
        /// null until that runs, which is why every UseDefault setter checks it.
        /// </summary>
        private Telrirex.Data.Ado.AdoDataSourceSchemaLiterals DefaultLiterals { get; set; }

        #endregion

        #region Construction

        /// <summary>
        /// Loading runs inside the constructor, so any exception from cloning or creating the
        /// temporary data source escapes to the caller. info must not be null, since LoadLiterals
        /// calls Clone on it.
        /// </summary>
        public ConfigureLiteralsWindowViewModel(AdoDataSourceInfo info)
        {
            this.DataSourceInfo = info;

            LoadLiterals();
        }
    
        #endregion

        #region Implementation

        string GetLiteral(bool useDefault, string literal)
        {
            if (useDefault)
            {
                return string.Empty;
            }

            return literal;
        }

        /// <summary>
        /// The SaveLiterals method.
        /// </summary>
		void SaveLiterals()
        {
            // An empty string is the stored marker for using the provider default, because
            // LoadLiterals treats a null or empty Value as a set flag. For example, with
            // UseDefaultDatePrefix on, DatePrefix shows the provider's default, yet an empty
            // string is saved, so the default is not frozen into the settings.
            DataSourceInfo.DateFormat = this.UseDefaultDateFormat ? string.Empty : DateFormat;
            DataSourceInfo.DatePrefix = this.UseDefaultDatePrefix ? string.Empty : DatePrefix;
            DataSourceInfo.DateSuffix = this.UseDefaultDateSuffix ? string.Empty : DateSuffix;
            DataSourceInfo.DBFalse = this.UseDefaultDbFalse ? string.Empty : DbFalse;
            DataSourceInfo.DBTrue = this.UseDefaultDbTrue ? string.Empty : DbTrue;
            DataSourceInfo.EscapePercentPrefix = this.UseDefaultEscapePercentPrefix ? string.Empty : EscapePercentPrefix;
            DataSourceInfo.EscapePercentSuffix = this.UseDefaultEscapePercentSuffix ? string.Empty : EscapePercentSuffix;
            DataSourceInfo.EscapeUnderscorePrefix = this.UseDefaultEscapeUnderscorePrefix ? string.Empty : EscapeUnderscorePrefix;
            DataSourceInfo.EscapeUnderscoreSuffix = this.UseDefaultEscapeUnderscoreSuffix ? string.Empty : EscapeUnderscoreSuffix;
            DataSourceInfo.LikePercent = this.UseDefaultLikePercent ? string.Empty : LikePercent;
            DataSourceInfo.LikeUnderscore = this.UseDefaultLikeUnderscore ? string.Empty : LikeUnderscore;
            DataSourceInfo.QuotePrefix = this.UseDefaultQuotePrefix ? string.Empty : QuotePrefix;
            DataSourceInfo.QuoteSuffix = this.UseDefaultQuoteSuffix ? string.Empty : QuoteSuffix;
            // Unlike LoadLiterals, this line has no ProviderSupportsTrim check. When trim is
            // unsupported the flag stays false, so TrimFormatString as it stands (null unless the
            // view set it) is written.
            DataSourceInfo.TrimFormatString = this.UseDefaultTrimFormatString ? string.Empty : TrimFormatString;
            DataSourceInfo.UnicodeLiteralEscape = this.UseDefaultUnicodeLiteralEscape ? string.Empty : UnicodeLiteralEscape;

            // Raised only after every setting is written, so a handler that closes the window sees
            // the saved values; the null check skips the call when nothing is attached.
            if (CloseRequested != null)
            {
                CloseRequested(this, new EventArgs());
            }
        }

        /// <summary>
        /// Fills DefaultLiterals and then every flag and value. The order matters: the defaults
        /// must exist before the flags are set, or the flag setters would copy nothing.
        /// </summary>
        void LoadLiterals()
        {
            // Declared outside the try so the finally can dispose it; it stays null if creation
            // throws, and then the finally does nothing.
            AdoDataSource dummyDataSource = null;

            try
            {
                // Works on a clone so that nulling the literals leaves DataSourceInfo untouched.
                // The as cast gives null if Clone returns another type, and NullifyLiterals would
                // then throw NullReferenceException.
                var dummyInfo = this.DataSourceInfo.Clone() as AdoDataSourceInfo;
                NullifyLiterals(dummyInfo);

                // With the literal settings null, the data source built here reports its own
                // defaults. The direct cast throws InvalidCastException if the factory returns
                // something that is not an AdoDataSource.
                dummyDataSource = (AdoDataSource)JetDataSourceFactory.CreateDataSource(dummyInfo, false, null);

                // Only the literals object is kept; it stays referenced after the data source is
                // disposed in the finally.
                DefaultLiterals = dummyDataSource.AdoSchema.Literals;

                // Each flag is set before its value and is read from DataSourceInfo, not from the
                // nulled clone. When the flag is on, its setter has already copied the default, so
                // the next line assigns the same string and raises nothing. Example: a stored
                // DateFormat Value of "" gives the flag true and DateFormat equal to the default,
                // while "yyyy-MM-dd" gives the flag false and DateFormat "yyyy-MM-dd".
                this.UseDefaultDateFormat = string.IsNullOrEmpty(this.DataSourceInfo.DateFormat.Value);
                this.DateFormat = this.UseDefaultDateFormat ? DefaultLiterals.DateFormat : this.DataSourceInfo.DateFormat.Value;
                this.UseDefaultDatePrefix = string.IsNullOrEmpty(this.DataSourceInfo.DatePrefix.Value);
                this.DatePrefix = this.UseDefaultDatePrefix ? DefaultLiterals.DatePrefix : this.DataSourceInfo.DatePrefix.Value;
                this.UseDefaultDateSuffix = string.IsNullOrEmpty(this.DataSourceInfo.DateSuffix.Value);
                this.DateSuffix = this.UseDefaultDateSuffix ? DefaultLiterals.DateSuffix : this.DataSourceInfo.DateSuffix.Value;
                this.UseDefaultDbFalse = string.IsNullOrEmpty(this.DataSourceInfo.DBFalse.Value);
                this.DbFalse = this.UseDefaultDbFalse ? DefaultLiterals.DBFalse : this.DataSourceInfo.DBFalse.Value;
                this.UseDefaultDbTrue = string.IsNullOrEmpty(this.DataSourceInfo.DBTrue.Value);
                this.DbTrue = this.UseDefaultDbTrue ? DefaultLiterals.DBTrue : this.DataSourceInfo.DBTrue.Value;
                this.UseDefaultEscapePercentPrefix = string.IsNullOrEmpty(this.DataSourceInfo.EscapePercentPrefix.Value);
                this.EscapePercentPrefix = this.UseDefaultEscapePercentPrefix ? DefaultLiterals.EscapePercentPrefix : this.DataSourceInfo.EscapePercentPrefix.Value;
                this.UseDefaultEscapePercentSuffix = string.IsNullOrEmpty(this.DataSourceInfo.EscapePercentSuffix.Value);
                this.EscapePercentSuffix = this.UseDefaultEscapePercentSuffix ? DefaultLiterals.EscapePercentSuffix : this.DataSourceInfo.EscapePercentSuffix.Value;
                this.UseDefaultEscapeUnderscorePrefix = string.IsNullOrEmpty(this.DataSourceInfo.EscapeUnderscorePrefix.Value);
                this.EscapeUnderscorePrefix = this.UseDefaultEscapeUnderscorePrefix ? DefaultLiterals.EscapeUnderscorePrefix : this.DataSourceInfo.EscapeUnderscorePrefix.Value;
                this.UseDefaultEscapeUnderscoreSuffix = string.IsNullOrEmpty(this.DataSourceInfo.EscapeUnderscoreSuffix.Value);
                this.EscapeUnderscoreSuffix = this.UseDefaultEscapeUnderscoreSuffix ? DefaultLiterals.EscapeUnderscoreSuffix : this.DataSourceInfo.EscapeUnderscoreSuffix.Value;
                this.UseDefaultLikePercent = string.IsNullOrEmpty(this.DataSourceInfo.LikePercent.Value);
                this.LikePercent = this.UseDefaultLikePercent ? DefaultLiterals.LikePercent : this.DataSourceInfo.LikePercent.Value;
                this.UseDefaultLikeUnderscore = string.IsNullOrEmpty(this.DataSourceInfo.LikeUnderscore.Value);
                this.LikeUnderscore = this.UseDefaultLikeUnderscore ? DefaultLiterals.LikeUnderscore : this.DataSourceInfo.LikeUnderscore.Value;
                this.UseDefaultQuotePrefix = string.IsNullOrEmpty(this.DataSourceInfo.QuotePrefix.Value);
                this.QuotePrefix = this.UseDefaultQuotePrefix ? DefaultLiterals.QuotePrefix : this.DataSourceInfo.QuotePrefix.Value;
                this.UseDefaultQuoteSuffix = string.IsNullOrEmpty(this.DataSourceInfo.QuoteSuffix.Value);
                this.QuoteSuffix = this.UseDefaultQuoteSuffix ? DefaultLiterals.QuoteSuffix : this.DataSourceInfo.QuoteSuffix.Value;
                this.UseDefaultUnicodeLiteralEscape = string.IsNullOrEmpty(this.DataSourceInfo.UnicodeLiteralEscape.Value);
                this.UnicodeLiteralEscape = this.UseDefaultUnicodeLiteralEscape ? DefaultLiterals.UnicodeLiteralEscape : this.DataSourceInfo.UnicodeLiteralEscape.Value;
                // Trim is loaded last and only when the provider supports it, matching the
                // condition in NullifyLiterals.
                if (DataSourceInfo.ProviderSupportsTrim)
                {
                    this.UseDefaultTrimFormatString = string.IsNullOrEmpty(this.DataSourceInfo.TrimFormatString.Value);
                    this.TrimFormatString = this.UseDefaultTrimFormatString ? DefaultLiterals.TrimFormatString : this.DataSourceInfo.TrimFormatString.Value;
                }
            }
            finally
            {
                // Disposes the temporary data source whether loading succeeded or threw.
                if (dummyDataSource != null)
                {
                    dummyDataSource.Dispose();
                }
            }
        }

        /// <summary>
        /// Sets the setting objects themselves to null, not their Value, on the clone it is given.
        /// TrimFormatString is left alone when the provider does not support trim.
        /// </summary>
        void NullifyLiterals(AdoDataSourceInfo info)
        {
            info.DateFormat = null;
            info.DatePrefix = null;
            info.DateSuffix = null;
            info.DBFalse = null;
            info.DBTrue = null;
            info.EscapePercentPrefix = null;
            info.EscapePercentSuffix = null;
            info.EscapeUnderscorePrefix = null;
            info.EscapeUnderscoreSuffix = null;
            info.LikePercent = null;
            info.LikeUnderscore = null;
            info.QuotePrefix = null;
            info.QuoteSuffix = null;
            info.UnicodeLiteralEscape = null;

            if (info.ProviderSupportsTrim)
            {
                info.TrimFormatString = null;
            }
        }

        #endregion

        #region Members

        /// <summary>
        /// A public delegate field rather than an event, so outside code can assign or invoke it as
        /// well as add handlers. SaveLiterals calls it with this view model as the sender.
        /// </summary>
        public EventHandler CloseRequested;

        private Command mySaveLiteralsCommand;
        
        #endregion
    }
}
