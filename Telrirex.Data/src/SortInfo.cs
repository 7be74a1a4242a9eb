/*
 * Pairs a field with a sort direction. Two instances are equal when their runtime types,
 * directions and fields all match, and the hash is built from the same two parts so that it agrees
 * with Equals. The field is fixed at construction and cannot be null, while Descending can be
 * changed afterwards.
 */
using System;

namespace Telrirex.Data
{
    internal class SortInfo<T> where T : FieldInfo
    {
        #region Methods

        public override bool Equals(object obj)
        {
            if (obj == null || this.GetType() != obj.GetType())
                return false;

            SortInfo<T> other = (SortInfo<T>)obj;

            if (Descending != other.Descending)
                return false;

            return Field.Equals(other.Field);
        }

        public override int GetHashCode()
        {
            return (0 ^ Descending.GetHashCode() ^ Field.GetHashCode());
        }

        #endregion
        
        #region Properties

        public bool Descending { get; set; }

        public T Field { get; }

        #endregion

        #region Constructors

        public SortInfo(T field)
        {
            // Null is rejected here, so Equals and GetHashCode can use Field without checking it.
            Field = field ?? throw new ArgumentNullException(nameof(field));
        }

        public SortInfo(T field, bool descending)
            : this(field)
        {
            Descending = descending;
        }

        #endregion
    }
}
