/*
 * Pairs a non-empty Guid with an arbitrary data payload as a serializable data contract and gives
 * it value equality. Equals and GetHashCode both walk the payload through the private helpers. The
 * helpers recurse into arrays element by element and otherwise use the object's own Equals and
 * GetHashCode. As a result, two results built from separate arrays with equal contents compare
 * equal and hash alike.
 */
namespace Telrirex.Services.Shared.Models
{
    #region Using Directives

    using System;
    using System.Linq;
    using System.Reflection;
    using System.Runtime.Serialization;

    #endregion

    [DataContract]
    [Obfuscation(Exclude = true)]
    internal class DataVisualResult : IExtensibleDataObject
    {
        #region Constructors

        /// <summary>
        /// Initializes a new instance of the DataVisualResult class.
        /// </summary>
        /// <param name="id">Data visual id.</param>
        /// <param name="data">Json data object.</param>
        public DataVisualResult(Guid id, object data)
        {
            // An empty Guid is rejected as if it were missing, so every instance carries a real
            // id.
            if (id == Guid.Empty)
            {
                throw new ArgumentNullException("id");
            }
            this.Id = id;

            // Data is required here, but the helpers below still handle nulls because they also
            // recurse into array elements, which may be null.
            if (data == null)
            {
	            throw new ArgumentNullException("data");
            }
	        this.Data = data;
        }

        #endregion

        #region Overrides

        /// <summary>
        /// Requires the exact same runtime type, so an instance of a derived class never equals a
        /// DataVisualResult.
        /// </summary>
        public override bool Equals(object obj)
        {
            if (obj == null || GetType() != obj.GetType())
            {
                return false;
            }

            var other = (DataVisualResult) obj;
          
            return
                this.Id == other.Id &&
                EqualsPrivate(this.Data, other.Data);
        }

        /// <summary>
        /// Sums the parts rather than XORing them; with Data = new[] { 1, 2 } the payload adds 1 +
        /// 2 = 3, because each int hashes to its own value.
        /// </summary>
        public override int GetHashCode()
        {
            return
                0 +
                this.Id.GetHashCode() +
                GetHashCode(this.Data);
        }

        #endregion


        private bool EqualsPrivate(object obj, object other)
        {
            // True when exactly one side is null; when both are null the method falls through
            // every branch and returns true.
            if (obj == null ^ other == null)
            {
                return false;
            }

            var objArray = obj as Array;
            var otherArray = other as Array;

            // An array never equals a non-array, even one holding the same values.
            if (objArray == null ^ otherArray == null)
            {
                return false;
            }

            if (objArray != null)
            {
                if (objArray.Length != otherArray.Length)
                {
                    return false;
                }

                // Compares element i with element i and recurses, so nested arrays are compared
                // deeply and element order matters.
                if (objArray.Cast<object>().Where((t, i) => !EqualsPrivate(objArray.GetValue(i), otherArray.GetValue(i))).Any())
                {
                    return false;
                }
            }
            else
            {
                //if the objects are primitive use their equals function
                if (obj != null && !obj.Equals(other))
                {
                    return false;
                }
            }
            return true;
        }

        private int GetHashCode(object obj)
        {
            var result = 0;

            var arrayObj = obj as Array;
            if (arrayObj != null)
            {
                // Adds the element hashes, so arrays with the same elements in any order hash
                // alike, which stays consistent with the order-sensitive comparison.
                result = arrayObj.Cast<object>().Aggregate(result, (current, element) => current + GetHashCode(element));
            }
            else
            {
                //if the objects is a primitive object use their hash code function
                if (obj != null)
                {
                    result += obj.GetHashCode();
                }
            }
            return result;
        }

        #region Properties

        [DataMember(Name = "id")]
        public Guid Id { get; private set; }

        [DataMember(Name = "data")]
        public object Data { get; private set; }

        #endregion

        #region Implementation of IExtensibleDataObject

        /// <summary>
        /// Gets or sets the structure that contains extra data.
        /// </summary>
        /// <returns>
        /// An <see cref="T:System.Runtime.Serialization.ExtensionDataObject"/> object that contains data that is not recognized as belonging to the data contract.
        public ExtensionDataObject ExtensionData { get; set; }

        #endregion
    }
}
