/*
 * Holds settings keyed by setting Name. Indexing by a name that is absent throws
 * KeyNotFoundException, and adding a duplicate name throws ArgumentException. Equality and hashing
 * ignore order: Equals checks the counts and then matches each setting against the one with the
 * same name, and GetHashCode XORs the settings' hashes.
 */
using System;
using System.Collections.ObjectModel;
using System.Reflection;
using System.Runtime.Serialization;
using System.ServiceModel;

namespace Telrirex.Services.Shared.Models
{
    [Obfuscation(Exclude = true)]
    [ServiceKnownType(typeof(Setting<>))]
    [CollectionDataContract(Namespace = "https://BelroTia/PrinoRio/Schemas/2015/3", Name = "SettingDictionaryOf")]
    internal class SettingDictionary<T> : KeyedCollection<string, Setting<T>>, IExtensibleDataObject
    {
        #region Overrides

        protected override string GetKeyForItem(Setting<T> setting)
        {
            return setting.Name;
        }

        public ExtensionDataObject ExtensionData { get; set; }

        public override bool Equals(object obj)
        {
            if (obj == null || GetType() != obj.GetType())
            {
                return false;
            }

            SettingDictionary<T> dictionary = (SettingDictionary<T>)obj;
            if (Count != dictionary.Count)
            {
                return false;
            }

            foreach (Setting<T> value in this)
            {
                if (!dictionary.Contains(value.Name))
                {
                    return false;
                }
                // The comparison of each setting is left to Setting<T>.Equals.
                if (!value.Equals(dictionary[value.Name]))
                {
                    return false;
                }
            }

            return true;
        }

        public override int GetHashCode()
        {
            int hashcode = 0;

            foreach (Setting<T> setting in this)
            {
                // XOR gives the same result in any order, as Equals requires.
                hashcode ^= setting.GetHashCode();
            }

            return hashcode;
        }

        #endregion
    }
}
