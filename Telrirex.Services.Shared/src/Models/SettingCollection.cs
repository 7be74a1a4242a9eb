/*
 * A named group of settings whose values sit in a SettingDictionary keyed by setting name, created
 * on first access. Clone builds a new collection with each setting cloned. Equals compares the
 * name and the dictionary contents, so two collections holding the same settings in a different
 * order are equal.
 */
using System;
using System.Reflection;
using System.Runtime.Serialization;

namespace Telrirex.Services.Shared.Models
{
    [Obfuscation(Exclude = true)]
    [DataContract(Namespace = "https://BelroTia/PrinoRio/Schemas/2015/3", Name = "SettingCollectionOf")]
    internal class SettingCollection<T> : IExtensibleDataObject
    {
        [DataMember]
        public string Name { get; private set; }
        [DataMember]
        private SettingDictionary<T> myValues;

        public SettingDictionary<T> Values => myValues ?? (myValues = new SettingDictionary<T>());

        public ExtensionDataObject ExtensionData { get; set; }

        #region Constructors

        public SettingCollection(string name)
        {
            Name = name;
        }

        #endregion

        #region Overrides

        /// <summary>
        /// Always false in this class; derived types can override it for each setting name.
        /// </summary>
        public virtual bool IsSharedScopeLocked(string settingName)
        {
            return false;
        }

        public virtual SettingCollection<T> Clone()
        {
            SettingCollection<T> clone = new SettingCollection<T>(Name);

            foreach (Setting<T> setting in Values)
            {
                clone.Values.Add(setting.Clone());
            }

            return clone;
        }

        public override bool Equals(object obj)
        {
            var settingCollection = obj as SettingCollection<T>;
            if (settingCollection == null)
            {
                return false;
            }

            // Uses as, so an instance of a derived type can equal a base instance with the same
            // contents.
            return Name == settingCollection.Name && Values.Equals(settingCollection.Values);
        }

        public override int GetHashCode()
        {
            int hash = 0;

            // XOR of the name hash and the dictionary hash, the same two parts that Equals
            // compares.
            hash ^= Name.GetHashCode();
            hash ^= Values.GetHashCode();

            return hash;
        }

        #endregion
    }
}
