/*
 * Describes one field: its name, caption, integer type code, class and case sensitivity, plus an
 * optional map from integer values to display captions. That map is fetched once through the
 * ValueCaptionsRequested event on first use. Lookups work both ways: a value gives its caption,
 * and a caption (matched in the current culture, ignoring case) gives its value. Equality and
 * ordering build on the base schema object and add the type code.
 */
using GartaDex;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.Serialization;

namespace Telrirex.Data
{
    [DataContract]
    internal class FieldInfo : SchemaObjectInfo, IComparable<FieldInfo>
    {
        [DataMember]
        private int myType;
        [DataMember]
        private FieldClass myClass;
        [DataMember]
        private Boolean myCaseSensitive;
        [DataMember]
        private Dictionary<int, String> myValueCaptions;
        [DataMember]
        private object ValueCaptionLock { get; set; } = new object();

        public Int32 Type
        {
            get { return this.myType; }
        }

        public Boolean CaseSensitive
        {
            get { return this.myCaseSensitive; }
            set { this.myCaseSensitive = value; }
        }

        public FieldClass Class
        {
            get { return this.myClass; }
        }

        /// <summary>
        /// Reading this triggers the one-time caption load when it has not happened yet.
        /// </summary>
        public Boolean HasValueCaptions
        {
            get { return this.ValueCaptions.Count > 0; }
        }

        public Boolean IsCodeField { get; set; }

#pragma warning disable 0618
        /// <summary>
        /// Loaded on first access with double-checked locking. The args create an empty dictionary
        /// when no handler fills one, so the result is never null.
        /// </summary>
        private Dictionary<int, string> ValueCaptions
        {
            get
            {
                if (this.myValueCaptions == null)
                {
                    lock (this.ValueCaptionLock)
                    {
                        if (this.myValueCaptions == null)
                        {
                            ItemsRequestedEventArgs<Dictionary<Int32, String>> e = new ItemsRequestedEventArgs<Dictionary<Int32, String>>();
                            this.OnValueCaptionsRequested(e);
                            this.myValueCaptions = e.Items;
                        }
                    }
                }

                return this.myValueCaptions;
            }
        }
#pragma warning restore 0618

        public event EventHandler<ItemsRequestedEventArgs<Dictionary<int, String>>> ValueCaptionsRequested;

        public FieldInfo()
        {
        }

        /// <summary>
        /// The name doubles as caption. Only this constructor sets Class; the others leave it at
        /// the default FieldClass value.
        /// </summary>
        public FieldInfo(String name, Int32 type, FieldClass fieldClass = FieldClass.Normal) : this(name, name, type)
        {
            this.myClass = fieldClass;
        }

        public FieldInfo(String name, Int32 type, Boolean caseSensitive) : this(name, name, type, caseSensitive)
        {
        }

        public FieldInfo(String name, String caption, Int32 type) : this(name, caption, type, false)
        {
        }

        public FieldInfo(String name, String caption, Int32 type, Boolean caseSensitive) : base(name, caption)
        {
            this.myType = type;
            this.myCaseSensitive = caseSensitive;
        }

        /// <summary>
        /// Returns null when no caption matches. For example, with captions {1: "Open", 2:
        /// "Closed"}, "closed" gives 2.
        /// </summary>
        public Int32? GetCaptionValue(String caption)
        {
            if (caption == null)
            {
                throw new ArgumentNullException("caption");
            }

            KeyValuePair<int, string> entry;
            if (!this.TryGetValueCaptionEntry(caption, out entry))
            {
                return null;
            }

            return entry.Key;
        }

        public String GetValueCaption(Int32 value)
        {
            String caption;
            return !this.ValueCaptions.TryGetValue(value, out caption) ? null : caption;
        }

        public Boolean ValueIsCaption(String value)
        {
            KeyValuePair<int, string> entry;
            return this.TryGetValueCaptionEntry(value, out entry);
        }

        /// <summary>
        /// Orders by the base comparison first and uses the type code only to break ties.
        /// </summary>
        public virtual Int32 CompareTo(FieldInfo other)
        {
            Int32 result = base.CompareTo(other);
            if (result == 0)
            {
                result = this.Type.CompareTo(other.Type);
            }

            return result;
        }

        /// <summary>
        /// Both objects must have the same runtime type. The base comparison honours this field's
        /// CaseSensitive flag, and the type codes must also be equal.
        /// </summary>
        public override Boolean Equals(SchemaObjectInfo other)
        {
            if (other == null || this.GetType() != other.GetType())
            {
                return false;
            }

            FieldInfo otherField = (FieldInfo)other;
            return base.Equals(otherField, this.CaseSensitive) && this.Type == otherField.Type;
        }

        public override Boolean Equals(object obj)
        {
            return this.Equals(obj as SchemaObjectInfo);
        }

        public override Int32 GetHashCode()
        {
            return 0 ^ base.GetHashCode() ^ this.Type.GetHashCode();
        }

        protected virtual void OnValueCaptionsRequested(ItemsRequestedEventArgs<Dictionary<Int32, String>> e)
        {
            this.ValueCaptionsRequested?.Invoke(this, e);
        }

        /// <summary>
        /// The first caption that matches in enumeration order wins. A default KeyValuePair has a
        /// null Value, so a null Value is how a miss is detected.
        /// </summary>
        private Boolean TryGetValueCaptionEntry(String caption, out KeyValuePair<Int32, String> entry)
        {
            entry = this.ValueCaptions.FirstOrDefault(valueCaption => valueCaption.Value.Equals(caption, StringComparison.CurrentCultureIgnoreCase));
            return entry.Value != null;
        }
    }
}
