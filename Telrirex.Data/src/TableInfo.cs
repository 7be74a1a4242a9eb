/*
 * Describes a table or view: its record count, view flag, last-processed time, and lazily loaded
 * fields, primary key and foreign keys. None of these three collections is built here. The first
 * read of Fields, PrimaryKey or ForeignKeys raises a request event and stores whatever the handler
 * put into the event args. That happens under one shared lock with a second null check, so
 * concurrent first reads raise the event once. The loaded fields are put into a case-insensitive
 * FieldDictionary, and each field's value-caption and favorites events are forwarded as this
 * table's events. A handler for each request event must be attached before the first read.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Runtime.Serialization;

using Telrirex.Data.Shared;
using GartaDex;

namespace Telrirex.Data
{
    [DataContract]
    internal class TableInfo : SchemaObjectInfo, IComparable<TableInfo>
    {
        #region Events

        public event EventHandler<ItemsRequestedEventArgs<List<FieldInfo>>> FieldsRequested;
        public event EventHandler<ItemsRequestedEventArgs<FieldCollection>> PrimaryKeyRequested;
        public event EventHandler<ItemsRequestedEventArgs<TableLinkCollection>> ForeignKeysRequested;
        public event EventHandler<ValueCaptionEventArgs> ValueCaptionsRequested;

        protected void Field_FavoritesChanged(object sender, FavoritesChangedEventArgs e)
        {
            // Relays a field's favorites change with this table as Parent and the field as Child,
            // so listeners on the table learn which field changed.
            OnFavoritesChanged(new FavoritesChangedEventArgs(this, e.Child));
        }

        #endregion

        #region Methods

        public override bool Equals(object obj)
        {
            if (obj == null || this.GetType() != obj.GetType())
                return false;

            TableInfo table = (TableInfo)obj;
            // Delegates to the name-based comparison, which ignores case.
            return base.Equals(table);
        }

        public override int GetHashCode()
        {
            return base.GetHashCode();
        }

        public virtual bool PrimaryKeyMatches(RecordKeyFieldCollection keyFields)
        {
            // Keeps the order of the key fields, which matters to the positional comparison below.
            List<string> fieldIds = keyFields.Select(keyField => keyField.Id).ToList<string>();
            return PrimaryKeyMatches(fieldIds);
        }

        /// <summary>
        /// Both lists must have the same length and name the same field at every position, so the
        /// same fields in a different order do not match. Both sides are looked up through Fields,
        /// which loads the fields if needed.
        /// </summary>
        public virtual bool PrimaryKeyMatches(IList<string> keyFields)
        {
            if (PrimaryKey.Count != keyFields.Count)
                return false;

            for (int i = 0; i < PrimaryKey.Count; i++)
            {
                FieldInfo primary = Fields[PrimaryKey[i]];
                FieldInfo other = Fields[keyFields[i]];

                if (!primary.Equals(other))
                    return false;
            }
            return true;
        }

        public virtual int CompareTo(TableInfo other)
        {
            return base.CompareTo(other);
        }

        protected virtual void OnFieldsRequested(ItemsRequestedEventArgs<List<FieldInfo>> e)
        {
            FieldsRequested?.Invoke(this, e);
        }

        protected virtual void OnPrimaryKeyRequested(ItemsRequestedEventArgs<FieldCollection> e)
        {
            PrimaryKeyRequested?.Invoke(this, e);
        }

        protected virtual void OnForeignKeysRequested(ItemsRequestedEventArgs<TableLinkCollection> e)
        {
            ForeignKeysRequested?.Invoke(this, e);
        }

        protected virtual void OnValueCaptionsRequested(ValueCaptionEventArgs e)
        {
            ValueCaptionsRequested?.Invoke(this, e);
        }

        /// <summary>
        /// Virtual so subclasses can supply their own dictionary; the default one looks fields up
        /// case-insensitively with the current culture.
        /// </summary>
        protected virtual FieldDictionary CreateFieldDictionary(IEnumerable<FieldInfo> fields)
        {
            return new FieldDictionary(fields, StringComparer.CurrentCultureIgnoreCase);
        }

        private void Field_ValueCaptionsRequested(object sender, ItemsRequestedEventArgs<Dictionary<int, string>> e)
        {
            // Senders that are not FieldInfo are ignored. The field's Name becomes the FieldId of
            // the relayed event.
            FieldInfo field = sender as FieldInfo;
            if (field != null) OnValueCaptionsRequested(new ValueCaptionEventArgs(field.Name, e.Items));
        }
        #endregion

        #region Properties

        private FieldDictionary myFields;
        public virtual FieldDictionary Fields
        {
            get
            {
                if (myFields == null)
                {
                    // Double-checked locking: the inner null check stops a thread that waited on
                    // the lock from raising the request a second time.
                    lock (TableFieldsLock)
                    {
                        if (myFields == null)
                        {
                            ItemsRequestedEventArgs<List<FieldInfo>> e = new ItemsRequestedEventArgs<List<FieldInfo>>();
                            // The handler is expected to fill e.Items synchronously, while the
                            // lock is still held.
                            OnFieldsRequested(e);

                            FieldDictionary fieldDictionary = CreateFieldDictionary(e.Items);
                            foreach (FieldInfo @field in fieldDictionary)
                            {
                                // Handlers are attached before the dictionary is published to
                                // myFields, so any thread that sees the fields also gets their
                                // events forwarded.
                                @field.ValueCaptionsRequested += Field_ValueCaptionsRequested;
                                @field.FavoritesChanged += Field_FavoritesChanged;
                            }

                            myFields = fieldDictionary;
                        }
                    }
                }
                return myFields;
            }
            // Assigning here skips the wiring done in the getter, so fields set this way do not
            // forward their favorites or value-caption events to this table.
            protected set { myFields = value; }
        }

        private FieldCollection myPrimaryKey;
        public FieldCollection PrimaryKey
        {
            get
            {
                if (myPrimaryKey == null)
                {
                    lock (TableFieldsLock)
                    {
                        if (myPrimaryKey == null)
                        {
                            ItemsRequestedEventArgs<FieldCollection> e = new ItemsRequestedEventArgs<FieldCollection>();
                            OnPrimaryKeyRequested(e);
                            // If the handler leaves Items null, the field stays null and the next
                            // read raises the request again.
                            myPrimaryKey = e.Items;
                        }
                    }
                }
                return myPrimaryKey;
            }
            protected set { myPrimaryKey = value; }
        }

        private TableLinkCollection myForeignKeys;
        public TableLinkCollection ForeignKeys
        {
            get
            {
                if (myForeignKeys == null)
                {
                    lock (TableFieldsLock)
                    {
                        if (myForeignKeys == null)
                        {
                            ItemsRequestedEventArgs<TableLinkCollection> e = new ItemsRequestedEventArgs<TableLinkCollection>();
                            OnForeignKeysRequested(e);
                            // Same rule as the primary key: a null result is not cached.
                            myForeignKeys = e.Items;
                        }
                    }
                }
                return myForeignKeys;
            }
            protected set { myForeignKeys = value; }
        }

        [DataMember]
        public uint? RecordCount { get; protected set; }

        [DataMember]
        public bool IsView { get; protected set; }

        /// <summary>
        /// Reading this property goes through Fields, so it can trigger the field request on first
        /// use.
        /// </summary>
        public bool HasFavoritedField
        {
            get
            {
                foreach (FieldInfo @field in Fields)
                {
                    if (@field.IsFavorite)
                        return true;
                }
                return false;
            }
        }

        [DataMember]
        public bool DisplayRecordCount { get; set; }

        [DataMember]
        public DateTime? LastProcessed { get; set; }

        [Obfuscation(Exclude = true)]
        public override string DisplayName
        {
            get
            {
                string display = base.DisplayName;

                // For example, "Orders" with DisplayRecordCount set and RecordCount 1200 is shown
                // as "Orders : 1200". Views and tables with no known count show no number.
                if (DisplayRecordCount && !IsView)
                {
                    if (RecordCount.HasValue)
                        display = string.Format("{0} : {1}", display, RecordCount);
                }

                return display;
            }
        }

        /// <summary>
        /// One lock is shared by Fields, PrimaryKey and ForeignKeys, so a first load of any one of
        /// them blocks first loads of the others.
        /// </summary>
        [DataMember]
        private object TableFieldsLock { get; set; } = new object();

        #endregion

        #region Constructors

        public TableInfo(string name)
            : this(name, name)
        { }

        public TableInfo(string name, string caption)
            : this(name, caption, null)
        { }

        public TableInfo(string name, string caption, uint? recordCount)
            : this(name, caption, recordCount, false)
        { }

        public TableInfo(string name, string caption, uint? recordCount, bool isView)
            : base(name, caption)
        {
            IsView = isView;
            RecordCount = recordCount;
        }

        /// <summary>
        /// This overload leaves RecordCount null and IsView false, so DisplayName never adds a
        /// count for such a table.
        /// </summary>
        public TableInfo(string name, string caption, DateTime lastProcessed)
            : base(name, caption)
        {
            LastProcessed = lastProcessed;
        }

        #endregion
    }
}
