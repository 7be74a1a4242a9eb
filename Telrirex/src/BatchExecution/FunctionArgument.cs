/*
 * Represents one function argument either as a cell range, given by a start and an optional end
 * ArgumentReference, or as a literal value. IsArray counts a value that is a sequence or an array
 * as multi-valued, and also a range whose end differs from its start. Equality compares values
 * element by element when both are sequences or arrays, then compares both references.
 * GetValueHashCode hashes sequences by their elements in order.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;

namespace Telrirex.BatchExecution
{
    internal class FunctionArgument
    {
        public ArgumentReference StartReference { get; private set; }

        public ArgumentReference EndReference { get; private set; }

        /// <summary>
        /// A range with no end reference, or with an end equal to its start, is a single cell.
        /// </summary>
        public bool IsArray => this.Value is IEnumerable<object> || this.Value is Array || (this.EndReference != null && !this.EndReference.Equals(this.StartReference));

        public object Value { get; set; }

        public FunctionArgument(ArgumentReference startReference, ArgumentReference endReference = null)
        {
            if (startReference == null)
            {
                throw new ArgumentNullException("startReference");
            }

            StartReference = startReference;
            EndReference = endReference;
        }

        public FunctionArgument(object value)
        {
            if (value == null)
            {
                throw new ArgumentNullException("value");
            }

            Value = value;
        }

        public override bool Equals(object obj)
        {
            if (obj == null || GetType() != obj.GetType())
            {
                return false;
            }

            var foa = (FunctionArgument)obj;

            if (Value == null && foa.Value != null)
            {
                return false;
            }
            
            if (Value != null)
            {
                // Arrays of reference types such as string[] are also IEnumerable<object>, so they
                // take the sequence branch, where shape is not checked; arrays of value types fall
                // through to the Array branch.
                var t = Value as IEnumerable<object>;
                var f = foa.Value as IEnumerable<object>;
                var ta = Value as Array;
                var fa = foa.Value as Array;

                if (t != null && f != null)
                {
                    if (!t.SequenceEqual(f))
                    {
                        return false;
                    }
                }
                else if (ta != null && fa != null)
                {
                    // Shape must match before elements are compared. Example: a 2 by 3 and a 3 by
                    // 2 int array with the same elements in order are unequal, because their first
                    // lengths differ.
                    if (ta.Rank != fa.Rank)
                    {
                        return false;
                    }

                    for (var i = 0; i < ta.Rank; i++)
                    {
                        if (ta.GetLength(i) != fa.GetLength(i))
                        {
                            return false;
                        }
                    }

                    t = ta.Cast<object>();
                    f = fa.Cast<object>();

                    if (!t.SequenceEqual(f))
                    {
                        return false;
                    }
                }
                else if (!Value.Equals(foa.Value))
                {
                    return false;
                }
            }
            
            if ((StartReference == null ^ foa.StartReference == null) ||
                (StartReference != null && !StartReference.Equals(foa.StartReference)))
            {
                return false;
            }

            if ((EndReference == null ^ foa.EndReference == null) ||
                (EndReference != null && !EndReference.Equals(foa.EndReference)))
            {
                return false;
            }

            return true;
        }

        public override int GetHashCode()
        {
            return (GetValueHashCode(Value)) + StartReference?.GetHashCode() ?? EndReference?.GetHashCode() ?? 0;
        }

        private static int GetValueHashCode(object value)
        {
            if (value is IEnumerable<object> || value is Array)
            {
                // Element hashes are folded in order with 17 and 31 under unchecked overflow, so
                // sequences that SequenceEqual accepts hash alike.
                var hash = 17;
                foreach (var item in (IEnumerable)value)
                {
                    hash = unchecked(hash * 31 + (item?.GetHashCode() ?? 0));
                }

                return hash;
            }

            return value?.GetHashCode() ?? 0;
        }
    }
}
