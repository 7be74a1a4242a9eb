/*
 * Wraps a slice of a record's values, from StartIndex up to but not including EndIndex, so that
 * the slice can serve as a dictionary or set key. Two wrappers are equal when their records have
 * the same length and the values in that slice match. The hash is an XOR of the slice's values,
 * computed once and then cached.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace Telrirex.Data
{
    internal class HashableRecord
    {
        private IList<object> Record { get; set; }
        private Int32 EndIndex { get; set; }
        private Int32 StartIndex { get; set; }

        private Int32? HashCode { get; set; }

        /// <summary>
        /// Requires 0 &lt;= startIndex &lt; endIndex &lt;= record.Count. For a 5-value record,
        /// endIndex 3 covers slots 0, 1 and 2.
        /// </summary>
        public HashableRecord(IList<object> record, Int32 endIndex, Int32 startIndex = 0)
        {
            if (record == null)
            {
                throw new ArgumentNullException("record");
            }

            if (endIndex > record.Count)
            {
                throw new ArgumentException("End index cannot be greater than the length of the record", "endIndex");
            }

            if (endIndex <= 0)
            {
                throw new ArgumentException("End index must be greater than 0.", "endIndex");
            }

            if (startIndex < 0)
            {
                throw new ArgumentException("Start index must be greater than or equal to 0.", "startIndex");
            }

            if (startIndex >= endIndex)
            {
                throw new ArgumentException("Start index must be less than end index.", "startIndex");
            }

            this.Record = record;
            this.EndIndex = endIndex;
            this.StartIndex = startIndex;
        }

        public override bool Equals(object obj)
        {
            if (obj == null || this.GetType() != obj.GetType())
            {
                return false;
            }

            HashableRecord other = (HashableRecord)obj;
            // Whole-record lengths must match even though only the slice is compared. The slice
            // bounds come from this instance.
            if (this.Record.Count != other.Record.Count)
            {
                return false;
            }

            for (Int32 i = this.StartIndex; i < this.EndIndex; i++)
            {
                object value = this.Record[i];
                object otherValue = other.Record[i];

                // A null matches only another null.
                if ((value == null) != (otherValue == null))
                {
                    return false;
                }

                if (value != null && !value.Equals(otherValue))
                {
                    return false;
                }
            }

            return true;
        }

        public override Int32 GetHashCode()
        {
            // The hash is computed once and cached, so later changes to values in the slice do not
            // alter it.
            if (!this.HashCode.HasValue)
            {
                Int32 hashCode = 0;
                for (Int32 i = this.StartIndex; i < this.EndIndex; i++)
                {
                    object value = this.Record[i];
                    if (value != null)
                    {
                        hashCode ^= value.GetHashCode();
                    }
                }

                this.HashCode = hashCode;
            }

            return this.HashCode.Value;
        }
    }
}
