/*
 * Edits an ADO data source's settings for a configuration screen. Each stored setting is exposed
 * as a bindable property that reads and writes straight through to the AdoDataSourceInfo obtained
 * by casting the base class's DataSourceInfo. The setters write and notify only when the new value
 * differs. The connection string is the exception: it is kept as a collection of per-attribute
 * view models, built lazily from the stored setting and rebuilt after SetConnectionString stores a
 * newly parsed string and clears the cache. GetConnectionString goes the other way, joining the
 * edited attributes back into one string. When sharing changes, UpdateScopes blanks password
 * attributes, reparses through SetConnectionString, copies scopes from a freshly built default
 * data source and then reloads scopes, in that order.
 */
namespace Telrirex.Configuration.Console.ViewModels.Ado
{
    using System;
    using System.Collections.Generic;
    using System.Collections.ObjectModel;
    using System.Linq;
    using System.Reflection;
    using TalbeTia.UI.ViewModels;
    using Telrirex.Data.Shared.Ado;
    using Telrirex.Services.Shared.Models;
    using GartaDex;
    using GartaDex.Resources;

    [Obfuscation(Exclude = true)]
    internal class AdoDataSourceViewModel : DataSourceViewModel
    {
        /// <summary>
        /// Expansion state for the three collapsible sections. It lives only in these fields and is
        /// never written to the data source, so UpdateScopes and the connection string reparse
        /// leave it untouched.
        /// </summary>
        private bool myIsConnectionSectionExpanded;
        private bool myIsDisplaySectionExpanded;
        private bool myIsSchemaLiteralsSectionExpanded;
        /// <summary>
        /// Cache behind AdoConnectionString. Null means the collection is not built yet or has been
        /// invalidated. SetConnectionString sets it back to null after storing a new parsed
        /// setting.
        /// </summary>
        private ObservableCollection<ConnectionStringSettingViewModel> myAdoConnectionString;
        /// <summary>
        /// Cache behind FriendlyNameDisplayFormat. It is built from the stored enum value on first
        /// read and changed afterwards only through that property's setter.
        /// </summary>
        private EnumViewModel<SchemaObjectDisplayFormat> myFriendlyNameDisplayFormat;

        public AdoDataSourceViewModel(AdoDataSourceInfo dataSource, IEnumerable<UserViewModel> users)
            : base(dataSource, users)
        {
            // Only the connection section starts expanded. The display and schema literal sections
            // start collapsed.
            this.IsConnectionSectionExpanded = true;
        }

        /// <summary>
        /// The collection is built lazily from the stored connection string on the first read.
        /// Assigning null through the private setter raises notification, and the next read
        /// rebuilds the collection from whatever setting is stored then.
        /// </summary>
        public ObservableCollection<ConnectionStringSettingViewModel> AdoConnectionString
        {
            get
            {
                // Each rebuild creates new attribute view models, so any reference kept to an
                // instance from an earlier build is no longer part of the collection.
                if (this.myAdoConnectionString == null)
                {
                    JetLogger.Instance.Log();
                    // The field is assigned directly rather than through the private setter, so
                    // building the collection raises no property change notification.
                    this.myAdoConnectionString = new ObservableCollection<ConnectionStringSettingViewModel>();
                    // With no ADO data source, or no stored connection string, the collection
                    // stays empty rather than null, so bindings and loops over it still work.
                    if (this.AdoDataSource != null && this.AdoDataSource.AdoConnectionString != null)
                    {
                        // Attributes are added in the order the stored Values enumerate them, and
                        // GetConnectionString later writes them back in this same collection
                        // order.
                        foreach (Setting<string> setting in this.AdoDataSource.AdoConnectionString.Values)
                        {
                            // The encryption flag is looked up by the raw attribute name from the
                            // stored setting, before the view model title-cases it.
                            this.myAdoConnectionString.Add(new ConnectionStringSettingViewModel(setting.Name, setting.Value)
                            {
                                IsEncrypted = this.AdoDataSource.AdoConnectionString.IsEncrypted(setting.Name)
                            });
                        }
                    }
                }

                // After the first build this returns the same collection instance until the cache
                // is cleared, so edits made to its items persist between reads.
                return this.myAdoConnectionString;
            }

            // The setter is private, so only this class can clear the cache. SetConnectionString
            // is the caller that does so.
            private set
            {
                this.myAdoConnectionString = value;
                // Raising the notification after a null assignment makes bindings read again,
                // which reaches the getter above and rebuilds the collection.
                this.OnPropertyChanged(nameof(this.AdoConnectionString));
            }
        }

        /// <summary>
        /// Like the other pass-through properties below, the getter reads the stored setting's
        /// Value on each call, with no cached copy. The setter compares first, so an unchanged
        /// value neither writes nor notifies. For example, assigning true while true is stored does
        /// nothing.
        /// </summary>
        public bool FriendlyNames
        {
            get => this.AdoDataSource.FriendlyNames.Value;
            set
            {
                if (this.AdoDataSource.FriendlyNames.Value != value)
                {
                    this.AdoDataSource.FriendlyNames.Value = value;
                    this.OnPropertyChanged(nameof(this.FriendlyNames));
                }
            }
        }

        /// <summary>
        /// For strings, != compares by value, and null differs from an empty string. Replacing a
        /// stored null with "" therefore writes the setting and raises notification.
        /// </summary>
        public string FriendlyGroupName
        {
            get => this.AdoDataSource.FriendlyGroupName.Value;
            set
            {
                if (this.AdoDataSource.FriendlyGroupName.Value != value)
                {
                    this.AdoDataSource.FriendlyGroupName.Value = value;
                    this.OnPropertyChanged(nameof(this.FriendlyGroupName));
                }
            }
        }

        public EnumViewModel<SchemaObjectDisplayFormat> FriendlyNameDisplayFormat
        {
            get
            {
                if (this.myFriendlyNameDisplayFormat == null)
                {
                    // The wrapper is created once from the stored value. Later changes to the
                    // stored value are not reflected here until the wrapper is replaced.
                    this.myFriendlyNameDisplayFormat = new EnumViewModel<SchemaObjectDisplayFormat>(this.AdoDataSource.FriendlyNameDisplayFormat.Value);
                }

                return this.myFriendlyNameDisplayFormat;
            }

            set
            {
                // Only assigning a different wrapper instance pushes its value into the setting.
                // Changing Value on the same instance never passes through this setter.
                if (!ReferenceEquals(this.myFriendlyNameDisplayFormat, value))
                {
                    // The field is updated before the setting, and the stored enum is taken from
                    // the wrapper just assigned, so the two agree after the setter returns.
                    this.myFriendlyNameDisplayFormat = value;
                    this.AdoDataSource.FriendlyNameDisplayFormat.Value = value.Value;
                    this.OnPropertyChanged(nameof(this.FriendlyNameDisplayFormat));
                }
            }
        }

        /// <summary>
        /// This property is virtual, so a derived view model can replace its read and write. The
        /// behaviour shown here matches the other pass-through properties.
        /// </summary>
        public virtual bool TrimTrailingSpaces
        {
            get => this.AdoDataSource.TrimTrailingSpaces.Value;
            set
            {
                if (this.AdoDataSource.TrimTrailingSpaces.Value != value)
                {
                    this.AdoDataSource.TrimTrailingSpaces.Value = value;
                    this.OnPropertyChanged(nameof(this.TrimTrailingSpaces));
                }
            }
        }

        /// <summary>
        /// This is a bool pass-through. A changed value goes straight into the stored setting, and
        /// its scope is among those reset in UpdateScopes.
        /// </summary>
        public bool CaseSensitiveSchema
        {
            get => this.AdoDataSource.CaseSensitiveSchema.Value;
            set
            {
                if (this.AdoDataSource.CaseSensitiveSchema.Value != value)
                {
                    this.AdoDataSource.CaseSensitiveSchema.Value = value;
                    this.OnPropertyChanged(nameof(this.CaseSensitiveSchema));
                }
            }
        }

        /// <summary>
        /// No range check is made here. Zero, negative numbers and any other int are written to the
        /// setting as given, provided the value differs from the stored one.
        /// </summary>
        public int CommandTimeout
        {
            get => this.AdoDataSource.CommandTimeout.Value;
            set
            {
                if (this.AdoDataSource.CommandTimeout.Value != value)
                {
                    this.AdoDataSource.CommandTimeout.Value = value;
                    this.OnPropertyChanged(nameof(this.CommandTimeout));
                }
            }
        }

        /// <summary>
        /// The prefix and suffix are separate settings, each written and notified on its own, so
        /// changing both raises two notifications.
        /// </summary>
        public string QuotePrefix
        {
            get => this.AdoDataSource.QuotePrefix.Value;
            set
            {
                if (this.AdoDataSource.QuotePrefix.Value != value)
                {
                    this.AdoDataSource.QuotePrefix.Value = value;
                    this.OnPropertyChanged(nameof(this.QuotePrefix));
                }
            }
        }

        public string QuoteSuffix
        {
            get => this.AdoDataSource.QuoteSuffix.Value;
            set
            {
                if (this.AdoDataSource.QuoteSuffix.Value != value)
                {
                    this.AdoDataSource.QuoteSuffix.Value = value;
                    this.OnPropertyChanged(nameof(this.QuoteSuffix));
                }
            }
        }

        /// <summary>
        /// LikePercent, LikeUnderscore and the four escape prefix and suffix properties below all
        /// follow the same compare, write and notify steps, each against its own stored setting.
        /// </summary>
        public string LikePercent
        {
            get => this.AdoDataSource.LikePercent.Value;
            set
            {
                if (this.AdoDataSource.LikePercent.Value != value)
                {
                    this.AdoDataSource.LikePercent.Value = value;
                    this.OnPropertyChanged(nameof(this.LikePercent));
                }
            }
        }

        public string EscapePercentPrefix
        {
            get => this.AdoDataSource.EscapePercentPrefix.Value;
            set
            {
                if (this.AdoDataSource.EscapePercentPrefix.Value != value)
                {
                    this.AdoDataSource.EscapePercentPrefix.Value = value;
                    this.OnPropertyChanged(nameof(this.EscapePercentPrefix));
                }
            }
        }

        public string EscapePercentSuffix
        {
            get => this.AdoDataSource.EscapePercentSuffix.Value;
            set
            {
                if (this.AdoDataSource.EscapePercentSuffix.Value != value)
                {
                    this.AdoDataSource.EscapePercentSuffix.Value = value;
                    this.OnPropertyChanged(nameof(this.EscapePercentSuffix));
                }
            }
        }

        public string LikeUnderscore
        {
            get => this.AdoDataSource.LikeUnderscore.Value;
            set
            {
                if (this.AdoDataSource.LikeUnderscore.Value != value)
                {
                    this.AdoDataSource.LikeUnderscore.Value = value;
                    this.OnPropertyChanged(nameof(this.LikeUnderscore));
                }
            }
        }

        public string EscapeUnderscorePrefix
        {
            get => this.AdoDataSource.EscapeUnderscorePrefix.Value;
            set
            {
                if (this.AdoDataSource.EscapeUnderscorePrefix.Value != value)
                {
                    this.AdoDataSource.EscapeUnderscorePrefix.Value = value;
                    this.OnPropertyChanged(nameof(this.EscapeUnderscorePrefix));
                }
            }
        }

        public string EscapeUnderscoreSuffix
        {
            get => this.AdoDataSource.EscapeUnderscoreSuffix.Value;
            set
            {
                if (this.AdoDataSource.EscapeUnderscoreSuffix.Value != value)
                {
                    this.AdoDataSource.EscapeUnderscoreSuffix.Value = value;
                    this.OnPropertyChanged(nameof(this.EscapeUnderscoreSuffix));
                }
            }
        }

        /// <summary>
        /// The date prefix, suffix and format are independent settings. Nothing here checks them
        /// against each other.
        /// </summary>
        public string DatePrefix
        {
            get => this.AdoDataSource.DatePrefix.Value;
            set
            {
                if (this.AdoDataSource.DatePrefix.Value != value)
                {
                    this.AdoDataSource.DatePrefix.Value = value;
                    this.OnPropertyChanged(nameof(this.DatePrefix));
                }
            }
        }

        public string DateSuffix
        {
            get => this.AdoDataSource.DateSuffix.Value;
            set
            {
                if (this.AdoDataSource.DateSuffix.Value != value)
                {
                    this.AdoDataSource.DateSuffix.Value = value;
                    this.OnPropertyChanged(nameof(this.DateSuffix));
                }
            }
        }

        /// <summary>
        /// DBTrue and DBFalse are separate strings, and nothing here stops them from holding the
        /// same value.
        /// </summary>
        public string DBTrue
        {
            get => this.AdoDataSource.DBTrue.Value;
            set
            {
                if (this.AdoDataSource.DBTrue.Value != value)
                {
                    this.AdoDataSource.DBTrue.Value = value;
                    this.OnPropertyChanged(nameof(this.DBTrue));
                }
            }
        }

        public string DBFalse
        {
            get => this.AdoDataSource.DBFalse.Value;
            set
            {
                if (this.AdoDataSource.DBFalse.Value != value)
                {
                    this.AdoDataSource.DBFalse.Value = value;
                    this.OnPropertyChanged(nameof(this.DBFalse));
                }
            }
        }

        /// <summary>
        /// The format string is stored exactly as typed. No parsing or validation happens in this
        /// view model.
        /// </summary>
        public string TrimFormatString
        {
            get => this.AdoDataSource.TrimFormatString.Value;
            set
            {
                if (this.AdoDataSource.TrimFormatString.Value != value)
                {
                    this.AdoDataSource.TrimFormatString.Value = value;
                    this.OnPropertyChanged(nameof(this.TrimFormatString));
                }
            }
        }

        public string DateFormat
        {
            get => this.AdoDataSource.DateFormat.Value;
            set
            {
                if (this.AdoDataSource.DateFormat.Value != value)
                {
                    this.AdoDataSource.DateFormat.Value = value;
                    this.OnPropertyChanged(nameof(this.DateFormat));
                }
            }
        }

        /// <summary>
        /// This is a bool pass-through like the others. It has its own caption and its own scope
        /// reset in UpdateScopes.
        /// </summary>
        public bool ShowBinaryFieldsInDrilldown
        {
            get => this.AdoDataSource.ShowBinaryFieldsInDrilldown.Value;
            set
            {
                if (this.AdoDataSource.ShowBinaryFieldsInDrilldown.Value != value)
                {
                    this.AdoDataSource.ShowBinaryFieldsInDrilldown.Value = value;
                    this.OnPropertyChanged(nameof(this.ShowBinaryFieldsInDrilldown));
                }
            }
        }

        /// <summary>
        /// Unlike the pass-through properties, the three section flags read and write private
        /// fields directly. The constructor sets only this one.
        /// </summary>
        public bool IsConnectionSectionExpanded
        {
            get => this.myIsConnectionSectionExpanded;
            set
            {
                if (this.myIsConnectionSectionExpanded != value)
                {
                    this.myIsConnectionSectionExpanded = value;
                    this.OnPropertyChanged(nameof(this.IsConnectionSectionExpanded));
                }
            }
        }

        public bool IsDisplaySectionExpanded
        {
            get => this.myIsDisplaySectionExpanded;
            set
            {
                if (this.myIsDisplaySectionExpanded != value)
                {
                    this.myIsDisplaySectionExpanded = value;
                    this.OnPropertyChanged(nameof(this.IsDisplaySectionExpanded));
                }
            }
        }

        public bool IsSchemaLiteralsSectionExpanded
        {
            get => this.myIsSchemaLiteralsSectionExpanded;
            set
            {
                if (this.myIsSchemaLiteralsSectionExpanded != value)
                {
                    this.myIsSchemaLiteralsSectionExpanded = value;
                    this.OnPropertyChanged(nameof(this.IsSchemaLiteralsSectionExpanded));
                }
            }
        }

        /// <summary>
        /// This string setting follows the same pattern as the others, and its scope is also among
        /// those reset in UpdateScopes.
        /// </summary>
        public string UnicodeLiteralEscape
        {
            get => this.AdoDataSource.UnicodeLiteralEscape.Value;
            set
            {
                if (this.AdoDataSource.UnicodeLiteralEscape.Value != value)
                {
                    this.AdoDataSource.UnicodeLiteralEscape.Value = value;
                    this.OnPropertyChanged(nameof(this.UnicodeLiteralEscape));
                }
            }
        }

        /// <summary>
        /// This is null when DataSourceInfo is not an AdoDataSourceInfo. All the pass-through
        /// properties depend on it being non-null.
        /// </summary>
        private AdoDataSourceInfo AdoDataSource => this.DataSourceInfo as AdoDataSourceInfo;

        /// <summary>
        /// Rebuilds the connection string from the edited attributes in collection order. Each
        /// attribute keeps its current value and scope, under its title-cased name.
        /// </summary>
        public string GetConnectionString()
        {
            JetLogger.Instance.Log();
            // Starting from an empty setting means the result holds exactly the attributes in the
            // collection, with nothing left over from the stored string.
            var connectionString = new AdoConnectionStringSetting();
            // Reading AdoConnectionString can first build the collection from the stored setting,
            // so calling this before any read still returns the stored attributes.
            foreach (ConnectionStringSettingViewModel attribute in this.AdoConnectionString)
            {
                // AttributeName is title-cased, so an attribute stored as "user id" is written
                // back as "User Id".
                connectionString.Values.Add(new Setting<string>(attribute.AttributeName, new SettingValue<string>(attribute.Value, attribute.Scope.Value), false));
            }

            return connectionString.ToString();
        }

        /// <summary>
        /// Parses the given string into a new setting and drops attributes with empty values. It
        /// then stores the result on the data source and clears the attribute cache, so the
        /// collection is rebuilt from the stored setting.
        /// </summary>
        public void SetConnectionString(string connectionString)
        {
            JetLogger.Instance.Log();
            var attributes = new List<ConnectionStringSettingViewModel>();
            // The string is parsed with the current shared flag, so the resulting scopes match the
            // present sharing state.
            var connectionStringSetting = new AdoConnectionStringSetting(connectionString, this.IsShared);
            // Count is read on each pass, so the loop bound shrinks as empty attributes are
            // removed and the loop stops at the new last element.
            for (int index = 0; index < connectionStringSetting.Values.Count; index++)
            {
                // The entry is taken by index before any removal, so setting.Name still names the
                // element removed below.
                Setting<string> setting = connectionStringSetting.Values[index];
                // Empty attributes are removed from the parsed setting itself. The index is
                // stepped back so the element that shifts into this slot is still visited. For
                // example, with values a, "", b, removing index 1 moves b to index 1, and the
                // decrement followed by the loop increment revisits 1.
                if (string.IsNullOrEmpty(setting.Value.Value))
                {
                    connectionStringSetting.Values.Remove(setting.Name);
                    index--;
                }
                else
                {
                    // The lookup matches exactly, comparing the parsed name with the title-cased
                    // names already held in the collection.
                    ConnectionStringSettingViewModel attributeViewModel = this.AdoConnectionString.FirstOrDefault(attribute => attribute.AttributeName == setting.Name);
                    if (attributeViewModel != null)
                    {
                        // A matching view model already in the collection has its value replaced
                        // in place by the parsed value.
                        attributeViewModel.Value = setting.Value.Value;
                    }
                    else
                    {
                        // Without a match, a new view model is made from the parsed name, which
                        // its constructor title-cases.
                        attributeViewModel = new ConnectionStringSettingViewModel(setting.Name, setting.Value);
                    }

                    // The encryption flag is refreshed from the newly parsed setting, whether the
                    // attribute view model was reused or created.
                    attributeViewModel.IsEncrypted = connectionStringSetting.IsEncrypted(setting.Name);
                    attributes.Add(attributeViewModel);
                }
            }

            // The parsed setting, with empty attributes removed, becomes the stored one. Setting
            // the collection to null makes the next read of AdoConnectionString rebuild it from
            // this setting and notifies bindings.
            this.AdoDataSource.AdoConnectionString = connectionStringSetting;
            this.AdoConnectionString = null;
        }

        /// <summary>
        /// Runs when sharing changes. Password attributes are blanked, the connection string is
        /// reparsed under the new shared flag, and every setting's scope is reset to the scope a
        /// freshly created data source of the same name and sharing would get.
        /// </summary>
        protected override void UpdateScopes()
        {
            // Only the scopes of this defaults instance are used. None of its values are copied
            // over.
            var defaults = new AdoDataSourceInfo(new DataSourceSettings(this.Name, DataSourceType.Universal, this.IsShared, false));
            // Reading the collection here builds it from the stored setting if it has not been
            // read yet, so the password check always has attributes to look at.
            foreach (ConnectionStringSettingViewModel attribute in this.AdoConnectionString)
            {
                // The check runs on the title-cased name held by the view model, not on the raw
                // name from the stored string.
                if (AdoConnectionStringSetting.IsPasswordAttribute(attribute.AttributeName))
                {
                    // Password values are cleared before the reparse below, so the empty-value
                    // check there drops them from the stored string.
                    attribute.Value = string.Empty;
                }
            }

            // This has to run before the scope assignments and ReloadScopes, because it replaces
            // the stored connection string setting and resets the attribute collection.
            this.SetConnectionString(this.AdoDataSource.AdoConnectionString.ToString());
            // Each line below gives one stored setting the scope that the default instance
            // assigned. This includes settings with no property on this screen, such as
            // BlankFilterMatchesNull, DisplayEmptyTables, DisplayFavorites, DisplayRecordCount and
            // TableListFilter. The connection string is not in this list, because its scopes come
            // from the reparse above under the current shared flag.
            this.AdoDataSource.BlankFilterMatchesNull.Scope = defaults.BlankFilterMatchesNull.Scope;
            this.AdoDataSource.CaseSensitiveSchema.Scope = defaults.CaseSensitiveSchema.Scope;
            this.AdoDataSource.CommandTimeout.Scope = defaults.CommandTimeout.Scope;
            this.AdoDataSource.DateFormat.Scope = defaults.DateFormat.Scope;
            this.AdoDataSource.DatePrefix.Scope = defaults.DatePrefix.Scope;
            this.AdoDataSource.DateSuffix.Scope = defaults.DateSuffix.Scope;
            this.AdoDataSource.DBFalse.Scope = defaults.DBFalse.Scope;
            this.AdoDataSource.DBTrue.Scope = defaults.DBTrue.Scope;
            this.AdoDataSource.DisplayEmptyTables.Scope = defaults.DisplayEmptyTables.Scope;
            this.AdoDataSource.DisplayFavorites.Scope = defaults.DisplayFavorites.Scope;
            this.AdoDataSource.DisplayRecordCount.Scope = defaults.DisplayRecordCount.Scope;
            this.AdoDataSource.EscapePercentPrefix.Scope = defaults.EscapePercentPrefix.Scope;
            this.AdoDataSource.EscapePercentSuffix.Scope = defaults.EscapePercentSuffix.Scope;
            this.AdoDataSource.EscapeUnderscorePrefix.Scope = defaults.EscapeUnderscorePrefix.Scope;
            this.AdoDataSource.EscapeUnderscoreSuffix.Scope = defaults.EscapeUnderscoreSuffix.Scope;
            this.AdoDataSource.FriendlyGroupName.Scope = defaults.FriendlyGroupName.Scope;
            this.AdoDataSource.FriendlyNameDisplayFormat.Scope = defaults.FriendlyNameDisplayFormat.Scope;
            this.AdoDataSource.FriendlyNames.Scope = defaults.FriendlyNames.Scope;
            this.AdoDataSource.LikePercent.Scope = defaults.LikePercent.Scope;
            this.AdoDataSource.LikeUnderscore.Scope = defaults.LikeUnderscore.Scope;
            this.AdoDataSource.QuotePrefix.Scope = defaults.QuotePrefix.Scope;
            this.AdoDataSource.QuoteSuffix.Scope = defaults.QuoteSuffix.Scope;
            this.AdoDataSource.ShowBinaryFieldsInDrilldown.Scope = defaults.ShowBinaryFieldsInDrilldown.Scope;
            this.AdoDataSource.TableListFilter.Scope = defaults.TableListFilter.Scope;
            this.AdoDataSource.TrimFormatString.Scope = defaults.TrimFormatString.Scope;
            this.AdoDataSource.TrimTrailingSpaces.Scope = defaults.TrimTrailingSpaces.Scope;
            this.AdoDataSource.UnicodeLiteralEscape.Scope = defaults.UnicodeLiteralEscape.Scope;
            // Called last, so the reload sees every scope assigned above.
            this.ReloadScopes();
        }

        /// <summary>
        /// Maps the property names shown on this screen to their resource captions. Any name not
        /// listed here falls through to the base class.
        /// </summary>
        public override string GetPropertyCaption(string propertyName)
        {
            // Names are tested one after another, and the first match returns. The literals are
            // the same names the properties above pass to OnPropertyChanged, so a lookup by a
            // notified name finds its caption.
            if (propertyName.IsEquivalentTo("AdoConnectionString"))
            {
                return StringResources.ConnectionStringPropertyCaption;
            }

            if (propertyName.IsEquivalentTo("FriendlyNames"))
            {
                return StringResources.FriendlyNamesAdoPropertyCaption;
            }

            if (propertyName.IsEquivalentTo("FriendlyGroupName"))
            {
                return StringResources.FriendlyNamesGroupAdoPropertyCaption;
            }

            if (propertyName.IsEquivalentTo("FriendlyNameDisplayFormat"))
            {
                return StringResources.FriendlyNameDisplayFormatPropertyCaption;
            }

            if (propertyName.IsEquivalentTo("TrimTrailingSpaces"))
            {
                return StringResources.TrimTrailingSpacesPropertyCaption;
            }

            if (propertyName.IsEquivalentTo("CaseSensitiveSchema"))
            {
                return StringResources.CaseSensitiveSchemaPropertyCaption;
            }

            if (propertyName.IsEquivalentTo("CommandTimeout"))
            {
                return StringResources.CommandTimeoutPropertyCaption;
            }

            if (propertyName.IsEquivalentTo("QuotePrefix"))
            {
                return StringResources.QuotePrefixPropertyCaption;
            }

            if (propertyName.IsEquivalentTo("QuoteSuffix"))
            {
                return StringResources.QuoteSuffixPropertyCaption;
            }

            if (propertyName.IsEquivalentTo("LikePercent"))
            {
                return StringResources.LikePercentPropertyCaption;
            }

            if (propertyName.IsEquivalentTo("LikeUnderscore"))
            {
                return StringResources.LikeUnderscorePropertyCaption;
            }

            if (propertyName.IsEquivalentTo("EscapePercentPrefix"))
            {
                return StringResources.EscapePercentPrefixPropertyCaption;
            }

            if (propertyName.IsEquivalentTo("EscapePercentSuffix"))
            {
                return StringResources.EscapePercentSuffixPropertyCaption;
            }

            if (propertyName.IsEquivalentTo("EscapeUnderscorePrefix"))
            {
                return StringResources.EscapeUnderscorePrefixPropertyCaption;
            }

            if (propertyName.IsEquivalentTo("EscapeUnderscoreSuffix"))
            {
                return StringResources.EscapeUnderscoreSuffixPropertyCaption;
            }

            if (propertyName.IsEquivalentTo("DatePrefix"))
            {
                return StringResources.DatePrefixPropertyCaption;
            }

            if (propertyName.IsEquivalentTo("DateSuffix"))
            {
                return StringResources.DateSuffixPropertyCaption;
            }

            if (propertyName.IsEquivalentTo("DateFormat"))
            {
                return StringResources.DateFormatPropertyCaption;
            }

            if (propertyName.IsEquivalentTo("DBTrue"))
            {
                return StringResources.DbTruePropertyCaption;
            }

            if (propertyName.IsEquivalentTo("DBFalse"))
            {
                return StringResources.DbFalsePropertyCaption;
            }

            if (propertyName.IsEquivalentTo("TrimFormatString"))
            {
                return StringResources.TrimFormatStringPropertyCaption;
            }

            if (propertyName.IsEquivalentTo("ShowBinaryFieldsInDrilldown"))
            {
                return StringResources.ShowBinaryFieldsInDrilldownPropertyCaption;
            }

            if (propertyName.IsEquivalentTo("UnicodeLiteralEscape"))
            {
                return StringResources.UnicodeLiteralEscapePropertyCaption;
            }

            // Any name not matched above, including properties declared on the base class, gets
            // its caption from the base implementation.
            return base.GetPropertyCaption(propertyName);
        }
    }
}
