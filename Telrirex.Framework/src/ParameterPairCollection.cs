/*
 * Holds string key/value pairs copied from an array and supports lookup by key. Keys are matched
 * with IsEquivalentTo, and duplicate keys are kept, so the indexer and Contains act on the first
 * equivalent pair in list order.
 */
using System.Collections;
using System.Collections.Generic;

using GartaDex;

namespace Telrirex.Framework
{
    /// <summary>
    /// Used by the Parameters dictionaries in DatasourceConfigurationSettings to allow either database or machine-specific
    /// parameters.
    /// </summary>
    internal class ParameterPairCollection : IEnumerable<KeyValuePair<string, string>>
    {
        public int Count
        {
            get { return Parameters.Count; }
        }

        public KeyValuePair<string, string> this[string key]
        {
            get
            {
                var result = Parameters.Find(pair => pair.Key.IsEquivalentTo(key));
                // A failed Find returns the default pair, so comparing against default detects
                // that no key matched.
                if (result.Equals(default(KeyValuePair<string,string>)))
                {
                    throw new System.ArgumentOutOfRangeException();
                }
                return result;
            }
        }

        private List<KeyValuePair<string, string>> myParameters;

        private List<KeyValuePair<string, string>> Parameters
        {
            get { return myParameters ?? (myParameters = new List<KeyValuePair<string, string>>()); }
        }

        public ParameterPairCollection(KeyValuePair<string, string>[] parameters)
        {
            // The array is copied into a new list, so later changes to the array do not affect the
            // collection; a null array makes the List constructor throw ArgumentNullException.
            myParameters = new List<KeyValuePair<string, string>>(parameters);
        }

        public bool Contains(string key)
        {
            return Parameters.Exists(pair => pair.Key.IsEquivalentTo(key));
        }

        #region IEnumerable<KeyValuePair<string,string>> Members

        public IEnumerator<KeyValuePair<string, string>> GetEnumerator()
        {
            // The field is set by the only constructor, so enumeration does not need the lazy
            // Parameters getter.
            return myParameters.GetEnumerator();
        }

        #endregion

        #region IEnumerable Members

        IEnumerator IEnumerable.GetEnumerator()
        {
            return GetEnumerator();
        }

        #endregion
    }
}
