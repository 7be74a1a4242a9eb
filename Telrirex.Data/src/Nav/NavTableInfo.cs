/*
 * Describes one table, identified for equality and hashing by its number; ordering puts caption
 * and name ahead of the number. Fields, keys, drilldown page id, relations and security filters
 * are loaded on first use by raising an event whose handler fills in the event args, and the
 * result is cached. Separate lock objects guard most of these loads. Field details and relations
 * arrive together through TableDetailsRequested, carried by LoadTableDetailsEventArgs, whose
 * collections are created on demand so they are never null.
 */
namespace Telrirex.Data.Nav
{
    using System;
    using System.Collections.Generic;
    using System.Diagnostics;
    using System.Linq;
    using System.Reflection;
    using FieldInfo = Telrirex.Data.FieldInfo;
    using System.Runtime.Serialization;
    using System.Xml.Linq;

    using Telrirex.Data.Shared.Nav;
    using GartaDex;

    /// <summary>
    /// Describes the table structure
    /// </summary>
    [DataContract]
    [DebuggerDisplay("No.={Number}, Name={Name}, Caption={Caption}")]
    [Obfuscation(Exclude = true)]
    class NavTableInfo : TableInfo, IComparable<NavTableInfo>
    {
        #region Constructors and Destructors

        /// <summary>
        /// Uses the name as the caption.
        /// </summary>
        public NavTableInfo(int number, string name)
            : this(number, name, name)
        {
        }

        /// <summary>
        /// Defaults: no record count, permissions with undefined read access, not virtual, data per
        /// company, not an app database table.
        /// </summary>
        public NavTableInfo(int number, string name, string caption)
            : this(number, name, caption, null, null, false, true, false)
        {
        }

        public NavTableInfo(
            int number,
            string name,
            string caption,
            uint? recordCount,
            NavTablePermission permissions = null,
            bool isVirtual = false,
            bool isDataPerCompany = true,
            bool isAppDatabaseTable = false)
            : base(name, caption, recordCount)
        {
            this.Number = number;
            this.IsView = false;
            this.DropFormat = NavSchemaObjectDropFormat.Caption;
            // A null permissions argument becomes an Undefined read permission, so SecurityFilters
            // can read RecordPermissions without a null check.
            this.Permissions = permissions ?? new NavTablePermission(NavTableDataReadPermission.Undefined);
            this.IsVirtual = isVirtual;
            this.IsDataPerCompany = isDataPerCompany;
            this.IsAppDatabaseTable = isAppDatabaseTable;
        }

        #endregion

        #region Public Properties

        /// <summary>
        /// Each lazy load has its own lock, so a slow field load does not block, for example, the
        /// drilldown page id. Keys shares FieldsLock with NavFields.
        /// </summary>
        [DataMember] private object FieldsLock { get; set; } = new object();

        [DataMember] private object TableFieldDetailsLock { get; set; } = new object();

        [DataMember] private object DrilldownPageIdLock { get; set; } = new object();

        [DataMember] private object SecurityFilterLock { get; set; } = new object();

        [DataMember] public int Number { get; private set; }

        public override FieldDictionary Fields => this.NavFields;

        public NavFieldDictionary NavFields
        {
            get
            {
                // The null check runs inside the lock, so concurrent first readers wait and only
                // one of them raises the events.
                lock (this.FieldsLock)
                {
                    if (this.myFields == null)
                    {
                        var eventArgs = new ItemsRequestedEventArgs<List<FieldInfo>>();

                        this.OnFieldsRequested(eventArgs);

                        // For tables numbered below SystemTableStart and not listed in
                        // NavTables.TablesWithoutDimensions, DimensionFieldsRequested is raised
                        // with the same event args so handlers can add to Items. The dictionary is
                        // then rebuilt from the combined list. Because the first dictionary is
                        // stored before the event is raised, a handler on the same thread that
                        // reads NavFields gets that dictionary back: the lock is re-entrant and
                        // myFields is no longer null.
                        if (!NavTables.TablesWithoutDimensions.Contains(Number) && Number < NavTableInfo.SystemTableStart)
                        {
                            this.myFields = (NavFieldDictionary)this.CreateFieldDictionary(eventArgs.Items);
                            this.OnDimensionFieldsRequested(eventArgs);
                        }
                        
                        this.myFields = (NavFieldDictionary)this.CreateFieldDictionary(eventArgs.Items);

                        // Each field's FieldDetailsRequested triggers the shared details load for
                        // the whole table, which raises its event only while myRelations is still
                        // null.
                        foreach (NavFieldInfo @field in this.myFields)
                        {
                            @field.FieldDetailsRequested += (sender, args) => this.LoadTableFieldDetails();
                            @field.FavoritesChanged += this.Field_FavoritesChanged;
                        }
                    }
                }

                return this.myFields;
            }
        }

        public NavKey PrimaryKey
        {
            get
            {
                // The first key is taken as the primary key. With no keys it stays null and is
                // checked again on the next read.
                if (this.myPrimaryKey == null && this.Keys.Count > 0)
                {
                    myPrimaryKey = this.Keys[0];
                }

                return this.myPrimaryKey;
            }
        }

        public NavKeyCollection Keys
        {
            get
            {
                // Double-checked under FieldsLock. If no handler supplies keys, an empty
                // collection is cached and the event is not raised again.
                if (this.myKeys == null)
                {
                    lock (this.FieldsLock)
                    {
                        if (this.myKeys == null)
                        {
                            var eventArgs = new ItemsRequestedEventArgs<List<NavKey>>();
                            this.OnKeysRequested(eventArgs);

                            this.myKeys = eventArgs.Items == null
                                              ? new NavKeyCollection(new List<NavKey>())
                                              : new NavKeyCollection(eventArgs.Items);
                        }
                    }
                }

                return this.myKeys;
            }
        }

        /// <summary>
        /// Example: number 2000000004 with no record count is a system table; the same number with
        /// a record count, or number 18, is not.
        /// </summary>
        public bool IsSystem => !RecordCount.HasValue && !(this.Number < NavTableInfo.SystemTableStart);

        [DataMember] public NavSchemaObjectDropFormat DropFormat { get; set; }

        public int DrilldownPageId
        {
            get
            {
                if (!this.myDrilldownPageId.HasValue)
                {
                    lock (this.DrilldownPageIdLock)
                    {
                        if (!this.myDrilldownPageId.HasValue)
                        {
                            // Starts at 0, so without a handler the id is 0. The nullable field
                            // then holds 0 and the event is not raised again.
                            var eventArgs = new EventArgs<int>(0);
                            this.OnDrilldownPageIdRequested(eventArgs);
                            this.myDrilldownPageId = eventArgs.Data;
                        }
                    }
                }

                return this.myDrilldownPageId.Value;
            }
        }

        public NavTableRelationCollection Relations
        {
            get
            {
                // Reading relations triggers the full details load, which also pushes field
                // details into the fields.
                if (this.myRelations == null)
                {
                    this.LoadTableFieldDetails();
                }

                if (this.myRelations == null)
                {
                    this.myRelations = new NavTableRelationCollection();
                }

                return this.myRelations;
            }
        }

        public XDocument Metadata { get; set; }

        public bool ContainsDeprecatedTableRelations { get; private set; }

        #endregion

        #region Public Events

        public event EventHandler<ItemsRequestedEventArgs<List<NavKey>>> KeysRequested;

        public event EventHandler<ItemsRequestedEventArgs<List<FieldInfo>>> DimensionFieldsRequested;

        public event EventHandler<EventArgs<int>> DrilldownPageIdRequested;

        public event EventHandler<LoadTableDetailsEventArgs> TableDetailsRequested;

        #endregion

        #region Public Methods and Operators

        /// <summary>
        /// Returns false at once on a count mismatch. Otherwise each name is resolved through
        /// NavFields in the given order, and the resulting array is handed to the Equals method of
        /// the key's field collection.
        /// </summary>
        public override bool PrimaryKeyMatches(IList<string> keyFields)
        {
            if (this.PrimaryKey.Fields.Count != keyFields.Count)
            {
                return false;
            }

            var fields = new NavFieldInfo[keyFields.Count];

            for (int i = 0; i < fields.Length; i++)
            {
                fields[i] = this.NavFields[keyFields[i]];
            }

            return this.PrimaryKey.Fields.Equals(fields);
        }
        
        public void LoadTableRelations(IEnumerable<NavTableRelation> tableRelations)
        {
            // Setting relations here also marks details as loaded. LoadTableFieldDetails checks
            // myRelations, so it will no longer raise TableDetailsRequested or load field details.
            this.myRelations = new NavTableRelationCollection(tableRelations);
        }
        
        public override bool Equals(object obj)
        {
            // Requires the exact same runtime type and compares Number only, matching GetHashCode.
            // NavTableDictionary.Contains(NavTableInfo) and the keys of NavTableFilterDictionary
            // depend on this pairing.
            if (obj == null || this.GetType() != obj.GetType())
            {
                return false;
            }

            var table = (NavTableInfo)obj;
            return this.Number == table.Number;
        }

        /// <summary>
        /// Serves as a hash function for a particular type. 
        /// </summary>
        /// <returns>
        /// A hash code for the current object.
        /// </returns>
        public override int GetHashCode()
        {
            return Number.GetHashCode();
        }

        /// <summary>
        /// Returns a <see cref="String" /> that represents this instance.
        /// </summary>
        /// <returns>
        /// A <see cref="String" /> that represents this instance.
        /// </returns>
        public override string ToString()
        {
            // The constructor sets DropFormat to Caption, which lands in the default branch.
            // NumberCaption for table 18 captioned "Customer" gives "18 Customer", which
            // NavTableDictionary can resolve back to 18 from its leading number.
            switch (this.DropFormat)
            {
                case NavSchemaObjectDropFormat.Number:
                    return this.Number.ToString();
                case NavSchemaObjectDropFormat.Name:
                    return this.Name;
                case NavSchemaObjectDropFormat.NumberCaption:
                    return string.Format("{0} {1}", this.Number.ToString(), this.Caption);
                default:
                    return this.Caption;
            }
        }

        /// <summary>
        /// Orders by culture-sensitive caption, then name, then number as a tiebreak. Example: two
        /// tables both captioned and named "Item", numbered 27 and 30, compare as 27 - 30 = -3.
        /// </summary>
        public int CompareTo(NavTableInfo other)
        {
            int result = string.Compare(Caption, other.Caption, StringComparison.CurrentCulture);

            if (result == 0)
            {
                result = string.Compare(Name, other.Name, StringComparison.CurrentCulture);
            }

            if (result == 0)
            {
                result = this.Number - other.Number;
            }

            return result;
        }

        public override int CompareTo(TableInfo other)
        {
            // Other TableInfo kinds fall back to the base comparison.
            if (other is NavTableInfo tmp)
            {
                return this.CompareTo(tmp);
            }

            return base.CompareTo(other);
        }
        
        #endregion

        #region Methods

        protected override FieldDictionary CreateFieldDictionary(IEnumerable<FieldInfo> fields)
        {
            return new NavFieldDictionary(fields);
        }

        protected virtual void OnKeysRequested(ItemsRequestedEventArgs<List<NavKey>> e)
        {
            var keysRequested = this.KeysRequested;
            if (keysRequested != null)
            {
                keysRequested(this, e);
            }
        }

        protected virtual void OnDimensionFieldsRequested(ItemsRequestedEventArgs<List<FieldInfo>> e)
        {
            var dimensionFieldsRequested = this.DimensionFieldsRequested;
            if (dimensionFieldsRequested != null)
            {
                dimensionFieldsRequested(this, e);
            }
        }

        protected virtual void OnDrilldownPageIdRequested(EventArgs<int> e)
        {
            var drilldownPageIdRequested = this.DrilldownPageIdRequested;
            if (drilldownPageIdRequested != null)
            {
                drilldownPageIdRequested(this, e);
            }
        }

        protected virtual void OnTableDetailsRequested(LoadTableDetailsEventArgs e)
        {
            var tableDetailsRequested = this.TableDetailsRequested;
            if (tableDetailsRequested != null)
            {
                tableDetailsRequested(this, e);
            }
        }

        private void LoadTableFieldDetails()
        {
            // myRelations serves as the loaded flag: once it is set, later calls return without
            // raising the event. Applying details reads NavFields, which may first load the fields
            // under FieldsLock while TableFieldDetailsLock is held.
            lock (this.TableFieldDetailsLock)
            {
                if (this.myRelations == null)
                {
                    var eventArgs = new LoadTableDetailsEventArgs();
                    this.OnTableDetailsRequested(eventArgs);

                    var tableRelations = eventArgs.TableRelations;
                    this.ContainsDeprecatedTableRelations = eventArgs.IsDeprecatedDetailsModel;

                    // Details whose number has no matching field are skipped.
                    foreach (NavFieldDetails fieldDetails in eventArgs.FieldDetails)
                    {
                        if (this.NavFields.TryGetSchemaObject(fieldDetails.Number, out NavFieldInfo field))
                        {
                            field.LoadDetails(fieldDetails);
                        }
                    }

                    // Assigned only after field details are applied, so the loaded flag stays
                    // unset if applying them throws.
                    this.myRelations = tableRelations;
                }
            }
        }
        
        #endregion

        /// <summary>
        /// Table numbers at or above this are excluded from dimension fields and count as system
        /// tables when they have no record count.
        /// </summary>
        public const int SystemTableStart = 2000000000;

        private NavFieldDictionary myFields;

        private NavKeyCollection myKeys;
        
        private NavKey myPrimaryKey;

        /// <summary>
        /// Nullable so that a loaded id of 0 is distinguished from one not yet requested.
        /// </summary>
        private int? myDrilldownPageId;

        private NavTableRelationCollection myRelations;
        
        private List<NavFilterInfo<string>> mySecurityFilters;
        
        [DataMember]
        public NavTablePermission Permissions { get; private set; }

        public IEnumerable<NavFilterInfo<string>> SecurityFilters
        {
            get
            {
                if (this.mySecurityFilters == null)
                {
                    lock (this.SecurityFilterLock)
                    {
                        if (this.mySecurityFilters == null)
                        {
                            // Each RecordPermissions entry becomes a filter on the field that
                            // NavFields returns for its key, with the entry's value passed as the
                            // filter value. The list is built once and cached.
                            mySecurityFilters = Permissions.RecordPermissions.Select(
                                    f => new NavFilterInfo<string>(NavFields[f.Key], f.Value, false))
                                .ToList();
                        }
                    }
                }

                return mySecurityFilters;
            }
        }

        [DataMember]
        public bool IsVirtual { get; private set; }

        public bool IsDataPerCompany { get; private set; }

        public bool IsAppDatabaseTable { get; private set; }

        [DataMember]
        public bool AddedByExtension { get; set; }

        [DataMember]
        public string SourceAppId { get; set; }

        public bool IsConfigureAIAuthorAssist { get; set; }
    }

    /// <summary>
    /// The getters create empty collections on first read, so LoadTableFieldDetails can iterate
    /// FieldDetails and store TableRelations even when no handler filled them in.
    /// </summary>
    internal class LoadTableDetailsEventArgs : EventArgs
    {
        private NavTableRelationCollection myTableRelations;

        private NavFieldDetailsDictionary myFieldDetails;

        public bool IsDeprecatedDetailsModel { get; set; }

        public NavTableRelationCollection TableRelations
        {
            get
            {
                if (this.myTableRelations == null)
                {
                    this.myTableRelations = new NavTableRelationCollection();
                }

                return this.myTableRelations;
            }
            set
            {
                this.myTableRelations = value;
            }
        }

        public NavFieldDetailsDictionary FieldDetails
        {
            get
            {
                if (this.myFieldDetails == null)
                {
                    this.myFieldDetails = new NavFieldDetailsDictionary();
                }

                return this.myFieldDetails;
            }
            set
            {
                this.myFieldDetails = value;
            }
        }
    }
}
