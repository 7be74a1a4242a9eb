using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;

namespace Telrirex.BatchExecution
{
    /// <summary>
    /// Describes a function argument.
    /// </summary>
    internal class FunctionArgument
    {
        #region Properties

        /// <summary>
        /// Gets the start reference of this argument.
        /// </summary>
        /// <remarks>May be <c>null</c>.</remarks>
        public ArgumentReference StartReference { get; private set; }

        /// <summary>
        /// Gets the end reference of this argument, if it is a range reference.
        /// </summary>
        /// <remarks>May be <c>null</c>.</remarks>
        public ArgumentReference EndReference { get; private set; }

        /// <summary>
        /// Gets an indication whether this instance describes an area reference.
        /// </summary>
        public bool IsArray => (Value is IEnumerable<object> || Value is Array || (EndReference != null && EndReference.Equals(StartReference) == false));

        /// <summary>
        /// Gets the value of this argument.
        /// </summary>
        /// <seealso cref="BatchExecution.ArgumentReference"/>
        public object Value { get; set; }

        #endregion // Properties


        #region Constructors

        /// <summary>
        /// Initializes a new instance of the <see cref="FunctionArgument"/> class.
        /// </summary>
        public FunctionArgument(ArgumentReference startReference, ArgumentReference endReference = null)
        {
            // This constructor leaves Value null; the other leaves both references null.
            if (startReference == null)
                throw new ArgumentNullException(nameof(startReference));
            StartReference = startReference;
            EndReference = endReference;
        }

        public FunctionArgument(object value)
        {
            if (value == null)
                throw new ArgumentNullException(nameof(value));
            Value = value;
        }

        #endregion // Constructors


        #region Object interface

        public override bool Equals(object obj)
        {
            if (obj == null || GetType() != obj.GetType())
                return false;
            FunctionArgument other = (FunctionArgument)obj;
            // When this Value is null and the other's is not, the result is false. A non-null
            // Value against a null one falls to the single-value branch, where Equals(null) is
            // false for ordinary types.
            if (Value == null && other.Value != null)
                return false;
            if (Value != null)
            {
                // Value should be a single value or an array
                if (Value is IEnumerable<object> thisArray && other.Value is IEnumerable<object> otherArray)
                {
                    if (thisArray.SequenceEqual(otherArray) == false)
                        return false;
                }
                else if (Value is Array thisMultiDim && other.Value is Array otherMultiDim)
                {
                    // Rank and each dimension length are checked first, because a flattened
                    // comparison would treat a 2x3 and a 3x2 array as equal.
                    if (thisMultiDim.Rank != otherMultiDim.Rank)
                        return false;
                    for (int i = 0; i < thisMultiDim.Rank; i++)
                    {
                        if (thisMultiDim.GetLength(i) != otherMultiDim.GetLength(i))
                            return false;
                    }
                    if (thisMultiDim.Cast<object>().SequenceEqual(otherMultiDim.Cast<object>()) == false)
                        return false;
                }
                else
                {
                    if (Value.Equals(other.Value) == false)
                        return false;
                }
            }
            if ((StartReference == null) != (other.StartReference == null))
                return false;
            if (StartReference != null && StartReference.Equals(other.StartReference) == false)
                return false;
            if ((EndReference == null) != (other.EndReference == null))
                return false;
            return EndReference == null || EndReference.Equals(other.EndReference);
        }

        public override int GetHashCode()
        {
            // ?? binds looser than +, so this reads as a + (StartReference?.GetHashCode()) ?? (0 +
            // ...). When StartReference is null, the whole sum is null and the end-reference hash
            // is used instead.
            return GetValueHashCode(Value) + StartReference?.GetHashCode() ?? 0 + EndReference?.GetHashCode() ?? 0;
        }

        private static int GetValueHashCode(object value)
        {
            // Arrays are compared by their elements in Equals, so they are hashed the same way.
            if (value is IEnumerable<object> || value is Array)
            {
                var hash = 17;
                foreach (var item in (IEnumerable)value)
                    hash = unchecked(hash * 31 + (item?.GetHashCode() ?? 0));
                return hash;
            }
            return value?.GetHashCode() ?? 0;
        }

        #endregion // Object interface
    }
}
