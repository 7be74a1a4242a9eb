/*
 * Holds a lookup result as a list of header strings plus a jagged array of values, for
 * data-contract serialization. The constructor copies the headers and converts the given
 * two-dimensional array with ToJaggedArray; only that jagged form is stored. Equals treats headers
 * as an unordered set and compares values cell by cell. GetHashCode XORs headers and non-null
 * cells.
 */
using GartaDex;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Reflection;
using System.Runtime.Serialization;

namespace Telrirex.Services.Shared.Models
{
    [Obfuscation(Exclude = true)]
    [DataContract(Name = "ReportOptionLookupResult", Namespace = "https://BelroTia/PrinoRio/Schemas/2015/3")]
    public class ReportOptionLookupResult : IExtensibleDataObject
    {
        #region Constructors
        /// <summary>
        /// Both arguments are required; a null one throws ArgumentNullException before anything is
        /// stored. An empty header sequence leaves Headers empty.
        /// </summary>
        public ReportOptionLookupResult(IEnumerable<string> headers, object[,] values)
        {
            if (headers == null)
                throw new ArgumentNullException("headers");
            if (values == null)
                throw new ArgumentNullException("values");

            foreach (var header in headers)
                Headers.Add(header);
            Values = values.ToJaggedArray();
        }
        #endregion

        #region Properties
        #region Public Properties
        private Collection<string> myHeaders;
        [DataMember]
        public Collection<string> Headers
        {
            get
            {
                return myHeaders ?? (myHeaders = new Collection<string>());
            }
        }

        [DataMember]
        public object[][] Values { get; private set; }
        #endregion

        #region IExtensibleDataObject Members

        #region Public Properties

        /// <summary>
        /// This property is unused. It is included here only to satisfy the requirements of the IExtensibleDataObject interface.
        /// </summary>
        public ExtensionDataObject ExtensionData { get; set; }

        #endregion

        #endregion

        #endregion

        #region Methods

        #region Internal Methods
        public override bool Equals(object obj)
        {
            if (obj == null || GetType() != obj.GetType()) return false;

            var other = (ReportOptionLookupResult)obj;

            // Headers are compared without regard to order: the counts must match and every header
            // here must appear in the other list.
            if (Headers.Count != other.Headers.Count)
                return false;
            if (!Headers.All(o => other.Headers.Contains(o)))
                return false;

            if (Values.Length != other.Values.Length)
                return false;

            // Values are compared by position. Inner arrays must be null together or have the same
            // length, and each cell is compared with static object.Equals, which counts two nulls
            // as equal and otherwise calls the first value's Equals.
            for (var i = 0; i < Values.Length; i++)
            {
                if (Values[i] == null ^ other.Values[i] == null)
                    return false;

                if (Values[i] != null)
                {
                    if (Values[i].Length != other.Values[i].Length)
                        return false;

                    for (var j = 0; j < Values[i].Length; j++)
                    {
                        if (!Equals(Values[i][j], other.Values[i][j]))
                            return false;
                    }
                }
            }
            return true;
        }

        public override int GetHashCode()
        {
            var result = 0;
            // ReSharper disable ImplicitlyCapturedClosure
            foreach (var str in Headers)
                result ^= str.GetHashCode();

            // When Values is null only the headers are hashed; null inner arrays and null cells
            // add nothing.
            if (Values == null)
                return result;
            foreach (var arr in Values.Where(valueSet => valueSet != null))
            {
                foreach (var value in arr)
                    result ^= value == null ? 0 : value.GetHashCode();
            }
            // ReSharper restore ImplicitlyCapturedClosure

            return result;
        }
        #endregion

        #endregion
    }
}
