/*
 * Holds setting collections keyed by Name through KeyedCollection. Lookup by name works, and
 * adding a second collection with an existing name throws ArgumentException. Equals needs the same
 * type and count, and for each collection an equal one under the same name in the other
 * dictionary, so order does not matter.
 */
using System;
using System.Collections.ObjectModel;
using System.Reflection;
using System.Runtime.Serialization;

namespace Telrirex.Services.Shared.Models
{
    [Obfuscation(Exclude = true)]
    [CollectionDataContract(Namespace = "https://BelroTia/PrinoRio/Schemas/2015/3", Name = "SettingCollectionDictionaryOf")]
    internal class SettingCollectionDictionary<T> : KeyedCollection<string, SettingCollection<T>>, IExtensibleDataObject
    {
        #region Overrides

        /// <summary>
        /// The key comes from the item itself, and Name has a private setter, so a stored
        /// collection cannot be renamed under its key.
        /// </summary>
        protected override string GetKeyForItem(SettingCollection<T> collection)
        {
            return collection.Name;
        }

        public ExtensionDataObject ExtensionData { get; set; }

        public override bool Equals(object obj)
        {
            if (obj == null || GetType() != obj.GetType())
            {
                return false;
            }

            var dictionary = (SettingCollectionDictionary<T>)obj;

            if (Count != dictionary.Count)
            {
                return false;
            }

            foreach (SettingCollection<T> collection in this)
            {
                if (!dictionary.Contains(collection.Name))
                {
                    return false;
                }

                if (!collection.Equals(dictionary[collection.Name]))
                {
                    return false;
                }
            }

            return true;
        }

        public override int GetHashCode()
        {
            int hashcode = 0;

            foreach (SettingCollection<T> collection in this)
            {
                if (collection != null)
                {
                    // XOR gives the same result in any order, matching Equals; null entries are
                    // skipped.
                    hashcode ^= collection.GetHashCode();
                }
            }

            return hashcode;
        }

        #endregion
    }
}
