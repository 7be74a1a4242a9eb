using System;
using System.Collections.Generic;
using System.Data.SqlTypes;
using System.Runtime.Serialization;

using Telrirex.Data.Shared.Resources;
using GartaDex;

namespace Telrirex.Data.Shared
{
    /// <summary>
    /// Information about a table stored in Jet Data that is considered a Favorite table.
    /// </summary>
    [DataContract]
    internal class FavoriteTable : IExtensibleDataObject
    {
        /// <summary>
        /// Deserialization fills these private fields without running a constructor, so the Changed
        /// subscription is present only on instances built with new.
        /// </summary>
        [DataMember]
        private string myId;
        [DataMember]
        private FieldCollection myFields;

        /// <summary>
        /// Gets the id of the table.
        /// </summary>
        public string Id
        {
            get => this.myId; 
        }

        /// <summary>
        /// Gets the fields in the table.
        /// </summary>
        public FieldCollection Fields
        {
            get => this.myFields;
        }

        /// <summary>
        /// Gets or sets if the element is a favorite element.
        /// </summary>
        [DataMember]
        public bool IsFavorite { get; set; }

        /// <summary>
        /// Gets or sets the extension data.
        /// </summary>
        public ExtensionDataObject ExtensionData { get; set; }

        /// <summary>
        /// Initializes a new instance of the <see cref="FavoriteTable"/> class.
        /// </summary>
        /// <param name="id">Id of the table.</param>
        public FavoriteTable(string id)
        {
            // Null gives ArgumentNullException and empty gives ArgumentException. Whitespace-only
            // ids are accepted.
            if (id == null)
            {
                throw new ArgumentNullException("id");
            }

            if (id == String.Empty)
            {
                throw new ArgumentException("id cannot be empty.");
            }

            this.myId = id;
            this.myFields = new FieldCollection();
            // Changes to the field list are re-raised as table changes carrying this table's id.
            this.myFields.Changed += new EventHandler<FieldsChangedEventArgs>(this.myFields_Changed);
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="FavoriteTable"/> class.
        /// </summary>
        /// <param name="id">Id of the table.</param>
        /// <param name="fields">Fields contained in the table.</param>
        public FavoriteTable(string id, IEnumerable<string> fields)
        {
            if (id == null)
            {
                throw new System.ArgumentNullException("id");
            }

            if (id == String.Empty)
            {
                throw new System.ArgumentException("id cannot be empty.");
            }

            this.myId = id;
            this.myFields = new FieldCollection(fields);
            this.myFields.Changed += new EventHandler<FieldsChangedEventArgs>(this.myFields_Changed);
        }

        internal event EventHandler<FavoriteTableChangedEventArgs> Changed;

        protected virtual void OnChanged(FavoriteTableChangedEventArgs e)
        {
            // With no subscribers this does nothing.
            this.Changed?.Invoke(this, e);
        }

        private void myFields_Changed(object sender, FieldsChangedEventArgs e)
        {
            this.OnChanged(new FavoriteTableChangedEventArgs(this.Id, e));
        }

        public override bool Equals(object obj)
        {
            if (obj == null || this.GetType() != obj.GetType())
            {
                return false;
            }

            FavoriteTable other = (FavoriteTable)obj;

            // Identity is the id alone. Fields and IsFavorite are ignored, and the comparison is
            // case-sensitive.
            return String.Compare(this.Id, other.Id) == 0;
        }

        public override int GetHashCode()
        {
            return this.Id.GetHashCode();
        }
    }

    internal class FavoriteTableChangedEventArgs : EventArgs
    {
        /// <summary>
        /// Gets the id of the table associated with the event.
        /// </summary>
        public string TableId { get; }

        /// <summary>
        /// Gets the args associated with the fields-changed event.
        /// </summary>
        public FieldsChangedEventArgs FieldsChangedEventArgs { get; }

        /// <summary>
        /// The private parameterless constructor keeps callers from creating args without a table
        /// id.
        /// </summary>
        public FavoriteTableChangedEventArgs(string tableId, FieldsChangedEventArgs e) : this()
        {
            this.TableId = tableId;
            this.FieldsChangedEventArgs = e;
        }

        private FavoriteTableChangedEventArgs()
        {
        }
    }
}
