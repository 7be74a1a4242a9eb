/*
 * Pairs a filter field with an array of string values, rejecting an empty field or a null or
 * null-containing array, and compares pairs by field and by each element in order.
 */
using System.Runtime.Serialization;

using GartaDex;

namespace Telrirex.Data.Shared
{
	[DataContract]
	internal class ArrayFilterPair : FilterPair<string[]>
	{
        public ArrayFilterPair(string field, string[] value)
			: base(field, value)
		{
			if (string.IsNullOrEmpty(field))
				throw new EmptyFilterFieldException();

            // A null array or any null element fails, but an empty array is accepted.
            if (value == null || ValueContainsNull(value))
				throw new EmptyFilterException(field);
		}

        private bool ValueContainsNull(string[] value)
	    {
            foreach (var s in value)
            {
                if (s == null)
                    return true;
            }
            return false;
	    }

		public override bool Equals(object obj)
		{
            if (obj == null || GetType() != obj.GetType()) return false;
            var other = (ArrayFilterPair)obj;

            if (Field != other.Field)
                return false;
            if (Value == null && other.Value == null)
                return true;
            if (Value == null || other.Value == null)
                return false;
            if (Value.Length != other.Value.Length)
                return false;
            for (int i = 0; i < Value.Length; i++)
            {
                if (Value[i] != other.Value[i])
                    return false;
            }
            return true;
		}

		public override int GetHashCode()
        {
            int result = 0;
            // XOR of the element hashes ignores order, so {"a","b"} and {"b","a"} hash alike, and
            // two equal strings cancel out; this stays consistent with Equals because equal pairs
            // share field and elements.
            foreach (var m in Value)
            {
                result = result ^ m.GetHashCode();
            }
            result = result ^ Field.GetHashCode();

            return result;
		}
	}
}
