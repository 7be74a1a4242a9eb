using System.Runtime.Serialization;
using System.Text;
using GartaDex;

namespace Telrirex.Data.Shared
{
    /// <summary>
    /// A class for representing a field of a Record key.
    /// </summary>
    [DataContract]
    internal class RecordKeyField : IExtensibleDataObject
    {
        private readonly object myData;
        private string myValue;

        /// <summary>
        /// Initializes a new instance of the <see cref="RecordKeyField"/> class.
        /// </summary>
        /// <param name="id">The ID.</param>
        /// <param name="value">The value.</param>
        public RecordKeyField(string id, string value)
        {
            Id = id ?? string.Empty;
            // A null value is stored as empty. The id-only constructor leaves it null, but the
            // getter still returns empty.
            Value = value ?? string.Empty;
        }

        public RecordKeyField(string id)
        {
            Id = id ?? string.Empty;
        }

        public RecordKeyField(string id, string value, object data)
            : this(id, value)
        {
            myData = data;
        }

        /// <summary>
        /// Gets the ID.
        /// </summary>
        /// <value>The ID.</value>
        [DataMember]
        public string Id { get; set; }

        /// <summary>
        /// Gets the value.
        /// </summary>
        /// <value>The value.</value>
        [DataMember]
        public string Value
        {
            get { return myValue ?? string.Empty; }
            private set { myValue = value; }
        }

        /// <summary>
        /// Gets the additional data.
        /// </summary>
        /// <value>The additional data.</value>
        public object Data
        {
            // Without extra data the value stands in, so fields built with and without data
            // compare by the same rule.
            get { return myData ?? Value; }
        }

        public ExtensionDataObject ExtensionData { get; set; }

        /// <summary>
        /// Gets a value indicating whether the specified Key fields is equal to this one.
        /// </summary>
        /// <param name="obj"></param>
        /// <returns>True if the fields match, false otherwise.</returns>
        public override bool Equals(object obj)
        {
            if (obj == null || GetType() != obj.GetType())
            {
                return false;
            }

            var compare = (RecordKeyField)obj;

            // Fields compare by id and data, not by value, so two fields with the same value but
            // different data are not equal.
            return Id.Equals(compare.Id) && Data.Equals(compare.Data);
        }

        /// <summary>
        /// Gets the hash code for this object.
        /// </summary>
        /// <returns>The hash code.</returns>
        public override int GetHashCode()
        {
            return 0 ^ Id.GetHashCode() ^ Data.GetHashCode();
        }

        /// <summary>
        /// Gets a <see cref="System.String"/> representation of this object.
        /// </summary>
        /// <returns>string representation</returns>
        public override string ToString()
        {
            var builder = new StringBuilder();
            builder.Append(Id.Quote("\""));
            builder.Append(",");
            // The text form holds only the id and value; the extra data is not written out.
            builder.Append(Value.Quote("\""));

            return builder.ToString();
        }
    }
}
