/*
 * Supplies a navigation data source's schema by asking event handlers, on first read, for its
 * dimensions, exclude-closing-dates filter, global dimensions, totaling accounts and
 * business-units flag, then caching each answer. Each of those lazy properties uses double-checked
 * locking on its own lock object, so first reads of different values don't wait on each other.
 * User access filters differ: the property wraps a callback that raises its event for a given user
 * whenever the filter dictionary calls it. The rest of the class maps integer field type codes to
 * categories, parses text into typed values and names the matching framework types.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.Runtime.Serialization;
using GartaDex;

namespace Telrirex.Data.Nav;

[DataContract]
class NavDataSourceSchema : DataSourceSchema {
    /// <summary>
    /// Cached typed view of base.Tables, filled by the first read of Tables.
    /// </summary>
    private NavTableDictionary myTables;
    /// <summary>
    /// Case-insensitive under the current culture; each dimension is stored under both its Name and
    /// its Caption.
    /// </summary>
    private LargeDictionary<string, NavFieldInfo> myDimensions;
    private NavigatorUserAccessFilterDictionary myUserAccessFilters;
    private string myExcludeClosingDatesFilter;
    private Dictionary<string, NavGlobalDimension> myGlobalDimensions;
    private Hashtable myTotalingAccounts;
    /// <summary>
    /// Nullable so that null means "not yet requested" and a cached false still counts as an
    /// answer.
    /// </summary>
    private bool? myHasBusinessUnits;

    /// <summary>
    /// One lock object per lazily loaded value, so a slow handler for one value blocks only readers
    /// of that value.
    /// </summary>
    [DataMember]
    object DimensionsLock { get; set; } = new();

    [DataMember]
    object UserAccessFiltersLock { get; set; } = new();

    [DataMember]
    object ExcludeClosingDatesFilterLock { get; set; } = new();

    [DataMember]
    object GlobalDimensionsLock { get; set; } = new();

    [DataMember]
    object TotalingAccountsLock { get; set; } = new();

    [DataMember]
    object HasBusinessUnitsLock { get; set; } = new();

    /// <summary>
    /// The cast only succeeds because the CreateTableDictionary override makes the base build a
    /// NavTableDictionary.
    /// </summary>
    public new NavTableDictionary Tables => myTables ?? (myTables = (NavTableDictionary)base.Tables);

    public LargeDictionary<string, NavFieldInfo> Dimensions {
        get {
            // Double-checked: the outer test skips the lock once loaded, and the inner test stops
            // a thread that waited on the lock from raising the event a second time.
            if (myDimensions == null) {
                lock (DimensionsLock) {
                    if (myDimensions == null) {
                        var e = new ItemsRequestedEventArgs<List<NavFieldInfo>>();
                        this.OnDimensionsRequested(e);
                        LargeDictionary<string, NavFieldInfo> dictionary = new(StringComparer.CurrentCultureIgnoreCase);

                        // The foreach variable is new on each pass, so each factory lambda returns
                        // its own dimension, and one object is reachable by either of its names.
                        foreach (var dimension in e.Items) {
                            dictionary.TryAdd(dimension.Name, () => dimension);
                            dictionary.TryAdd(dimension.Caption, () => dimension);
                        }

                        // Published only after the dictionary is fully built, so readers passing
                        // the outer null test never see a half-filled one.
                        myDimensions = dictionary;
                    }
                }
            }

            return myDimensions;
        }
    }

    public NavigatorUserAccessFilterDictionary UserAccessFilters {
        get {
            // The wrapper is created without a lock; the lambda runs when the dictionary asks for
            // a user, and its lock makes those handler calls run one at a time.
            if (myUserAccessFilters == null)
                myUserAccessFilters = new NavigatorUserAccessFilterDictionary(user => {
                    lock (UserAccessFiltersLock) {
                        var e = new UserAccessFiltersRequestedEventArgs(user);
                            
                        this.OnUserAccessFiltersRequested(e);
                        // Never null: the args create an empty NavTableDictionary when no handler
                        // set one.
                        return e.AccessFilters;
                    }
                });

            return myUserAccessFilters;
        }
    }

    public string ExcludeClosingDatesFilter {
        get {
            if (myExcludeClosingDatesFilter == null) {
                lock (ExcludeClosingDatesFilterLock) {
                    if (myExcludeClosingDatesFilter == null) {
                        var e = new ExcludeClosingDatesFilterRequestedEventArgs();
                            
                        this.OnExcludeClosingDatesFilterRequested(e);
                        // If the handlers leave this null, the field stays null and the next read
                        // raises the event again.
                        myExcludeClosingDatesFilter = e.ExcludeClosingDatesFilter;
                    }
                }
            }

            return myExcludeClosingDatesFilter;
        }
    }

    public Dictionary<string, NavGlobalDimension> GlobalDimensions {
        get {
            if (myGlobalDimensions == null) {
                lock (GlobalDimensionsLock) {
                    if (myGlobalDimensions == null) {
                        var e = new ItemsRequestedEventArgs<Dictionary<string, NavGlobalDimension>>();
                        // When the handler throws BelroTiaException, an empty dictionary is cached
                        // and the event is not raised again.
                        try {
                            this.OnGlobalDimensionsRequested(e);
                            // A null Items from the handlers is stored as null, so the event is
                            // raised again on the next read.
                            myGlobalDimensions = e.Items;
                        } catch (BelroTiaException) {
                            myGlobalDimensions = new();
                        }
                    }
                }
            }

            return myGlobalDimensions;
        }
    }

    public Hashtable TotalingAccounts {
        get {
            if (myTotalingAccounts == null) {
                lock (TotalingAccountsLock) {
                    if (myTotalingAccounts == null) {
                        var e = new ItemsRequestedEventArgs<Hashtable>();
                            
                        this.OnTotalingAccountsRequested(e);
                        // As with the other lazy values, a null result is not remembered and
                        // causes another request on the next read.
                        myTotalingAccounts = e.Items;
                    }
                }
            }

            return myTotalingAccounts;
        }
    }

    public bool HasBusinessUnits {
        get {
            if (myHasBusinessUnits == null) {
                lock (HasBusinessUnitsLock) {
                    if (myHasBusinessUnits == null) {
                        // With no subscriber no handler runs, so the cached answer is whatever
                        // these args were constructed with.
                        var e = new EventArgs<bool>(false);
                        this.OnHasBusinessUnitsRequested(e);
                        myHasBusinessUnits = e.Data;
                    }
                }
            }

            // Safe to unwrap: the field was just given e.Data, a non-nullable bool.
            return (bool)myHasBusinessUnits;
        }
    }

    /// <summary>
    /// Each of these is raised at most once per successful load by the matching property, except
    /// UserAccessFiltersRequested, which fires on each callback call.
    /// </summary>
    public event EventHandler<ItemsRequestedEventArgs<List<NavFieldInfo>>> DimensionsRequested;

    public event EventHandler<ExcludeClosingDatesFilterRequestedEventArgs> ExcludeClosingDatesFilterRequested;

    public event EventHandler<UserAccessFiltersRequestedEventArgs> UserAccessFiltersRequested;

    public event EventHandler<ItemsRequestedEventArgs<Dictionary<string, NavGlobalDimension>>> GlobalDimensionsRequested;

    public event EventHandler<ItemsRequestedEventArgs<Hashtable>> TotalingAccountsRequested;

    public event EventHandler<EventArgs<bool>> HasBusinessUnitsRequested;

    /// <summary>
    /// The base passes field types as plain ints; each test casts them back to NavFieldType.
    /// </summary>
    protected override bool IsNumericType(int fieldType) {
        return (NavFieldType)fieldType is NavFieldType.Decimal or NavFieldType.Integer or NavFieldType.BigInteger;
    }

    protected override bool IsDurationType(int fieldType) {
        return fieldType == (int)NavFieldType.Duration;
    }

    protected override bool IsBinaryType(int fieldType) {
        return (NavFieldType)fieldType is NavFieldType.Media or NavFieldType.MediaSet or NavFieldType.TableFilter or NavFieldType.Binary or NavFieldType.BLOB;
    }

    protected override bool IsRecordIdType(int fieldType) {
        return fieldType == (int)NavFieldType.RecordID;
    }

    protected override bool IsTextType(int fieldType) {
        // Duration and GUID count as text as well, so a field can fall into more than one
        // category, e.g. a GUID field passes both IsTextType and IsGuidType.
        return (NavFieldType)fieldType is NavFieldType.OemText or NavFieldType.OemCode or NavFieldType.Text or NavFieldType.DateFormula or NavFieldType.Code or NavFieldType.Option or NavFieldType.Duration or NavFieldType.GUID;
    }

    protected override bool IsDateType(int fieldType) {
        var enumType = (NavFieldType)fieldType;

        if (enumType is NavFieldType.Date or NavFieldType.Time or NavFieldType.DateTime) {
            return true;
        }

        return false;
    }

    protected override bool IsGuidType(int fieldType) {
        return fieldType == (int)NavFieldType.GUID;
    }

    protected override object ParseFieldValue(int fieldType, string value, CultureInfo culture) {
        switch ((NavFieldType)fieldType) {
            case NavFieldType.Date:
            case NavFieldType.Time:
            case NavFieldType.DateTime:
                // Time values go through the same date parser; text that fails to parse yields
                // DateTime.MinValue instead of throwing.
                return DateUtility.TryParseDate(value, out var date) ? date : DateTime.MinValue;
            case NavFieldType.Boolean:
                return this.IsTrue(value);
            case NavFieldType.Integer:
                // Integer and BigInteger use the current culture and throw on bad text or
                // out-of-range values, while decimals use the supplied culture, so "1,5" under a
                // culture with comma decimals gives 1.5.
                return Convert.ToInt32(value);
            case NavFieldType.BigInteger:
                return Convert.ToInt64(value);
            case NavFieldType.Decimal:
                return Convert.ToDecimal(value, culture);
            default:
                // Option, Code, GUID, binary and every other type come back as the unchanged
                // string.
                return value;
        }
    }

    /// <summary>
    /// Hook that makes the base hold a NavTableDictionary, which the Tables property relies on.
    /// </summary>
    protected override TableDictionary CreateTableDictionary(IEnumerable<TableInfo> tables) {
        return new NavTableDictionary(tables);
    }

    /// <summary>
    /// Matches the types produced by ParseFieldValue, adding byte[] for media, binary and BLOB
    /// fields; any other type maps to string.
    /// </summary>
    public Type GetFieldFrameworkType(NavFieldType fieldType) {
        switch (fieldType) {
            case NavFieldType.Date:
            case NavFieldType.Time:
            case NavFieldType.DateTime:
                return typeof(DateTime);
            case NavFieldType.Boolean:
                return typeof(bool);
            case NavFieldType.Integer:
                return typeof(int);
            case NavFieldType.BigInteger:
                return typeof(long);
            case NavFieldType.Decimal:
                return typeof(decimal);
            case NavFieldType.Media:
            case NavFieldType.MediaSet:
            case NavFieldType.Binary:
            case NavFieldType.BLOB:
                return typeof(byte[]);
            default:
                return typeof(string);
        }
    }

    /// <summary>
    /// Each raiser is virtual so a subclass can supply values without events; with no subscribers
    /// the call does nothing and the args keep their defaults.
    /// </summary>
    protected virtual void OnDimensionsRequested(ItemsRequestedEventArgs<List<NavFieldInfo>> e) {
        this.DimensionsRequested?.Invoke(this, e);
    }

    protected virtual void OnUserAccessFiltersRequested(UserAccessFiltersRequestedEventArgs e) {
        this.UserAccessFiltersRequested?.Invoke(this, e);
    }

    protected virtual void OnExcludeClosingDatesFilterRequested(ExcludeClosingDatesFilterRequestedEventArgs e) {
        this.ExcludeClosingDatesFilterRequested?.Invoke(this, e);
    }

    protected virtual void OnGlobalDimensionsRequested(ItemsRequestedEventArgs<Dictionary<string, NavGlobalDimension>> e) {
        this.GlobalDimensionsRequested?.Invoke(this, e);
    }

    protected virtual void OnTotalingAccountsRequested(ItemsRequestedEventArgs<Hashtable> e) {
        this.TotalingAccountsRequested?.Invoke(this, e);
    }

    protected virtual void OnHasBusinessUnitsRequested(EventArgs<bool> e) {
        this.HasBusinessUnitsRequested?.Invoke(this, e);
    }
}
