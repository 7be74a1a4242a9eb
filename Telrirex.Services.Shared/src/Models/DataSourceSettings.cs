/*
 * Holds one data source's identity, type, impersonation credentials and named settings, and
 * produces encrypted or decrypted copies of them. Encrypt and Decrypt both go through
 * ToggleEncryption. It clones the object, converts the impersonation fields and every setting
 * flagged IsEncrypted, at top level and inside each setting collection, then records the new state
 * in the private IsEncrypted flag. Equality and hashing use only Id, which is what
 * DataSourceUserDictionary keys on.
 */
using System.Reflection;
using System.Runtime.Serialization;
using Jet.Encryption;
using GartaDex;

namespace Telrirex.Services.Shared.Models
{
    [Obfuscation(Exclude = true)]
    [DataContract(Namespace = "https://BelroTia/PrinoRio/Schemas/2015/3", Name = "DataSourceSettings")]
    internal class DataSourceSettings : IExtensibleDataObject
    {
        /// <summary>
        /// The single key used by every encrypt and decrypt call in this class.
        /// </summary>
        private const ulong EncryptionKey = 0UL;

        [DataMember]
        public long? Id { get; set; }
        [DataMember]
        public string Name { get; set; }
        [DataMember]
        public DataSourceType Type { get; set; }
        [DataMember]
        public bool IsShared { get; set; }
        [DataMember]
        public bool IsDefault { get; set; }

        /// <summary>
        /// Serialized directly. The Settings getter creates it on first access, which also covers
        /// payloads that lack it, since data contract deserialization does not run the constructor.
        /// </summary>
        [DataMember]
        private SettingDictionary<string> mySettings;
        public SettingDictionary<string> Settings
        {
            get
            {
                if (mySettings == null)
                {
                    mySettings = new SettingDictionary<string>();
                }

                return mySettings;
            }
        }
        [DataMember]
        private SettingCollectionDictionary<string> mySettingCollections;
        /// <summary>
        /// Created lazily, the same way as Settings.
        /// </summary>
        public SettingCollectionDictionary<string> SettingCollections => mySettingCollections ?? (mySettingCollections = new SettingCollectionDictionary<string>());

        [DataMember]
        public bool IsDoubleHopDataSource { get; set; }

        /// <summary>
        /// Computed from Type and not serialized; these three properties use the static checks
        /// below.
        /// </summary>
        public bool IsNavDataSource => IsDataSourceTypeNav(Type);

        public bool IsBusinessCentralDataSource => IsDataSourceTypeBusinessCentral(Type);

        public bool IsGpDataSource => IsDataSourceTypeGp(Type);

        /// <summary>
        /// Private but serialized, so the encryption state travels with the data. Only the
        /// constructor and ToggleEncryption set it.
        /// </summary>
        [DataMember]
        private bool IsEncrypted { get; set; }
        [DataMember]
        public bool IsRunningInServiceTier { get; set; }

        [DataMember]
        public string ImpersonationUsername { get; set; }
        [DataMember]
        public string ImpersonationPassword { get; set; }
        [DataMember]
        public string ImpersonationDomain { get; set; }

        public ExtensionDataObject ExtensionData { get; set; }

        #region Constructors

        /// <summary>
        /// A null or empty name throws ArgumentNullException. isEncrypted states whether the
        /// supplied values are already encrypted, which decides what Encrypt and Decrypt later do.
        /// </summary>
        public DataSourceSettings(string name, DataSourceType type, bool isShared = false, bool isEncrypted = false)
        {
            if(string.IsNullOrEmpty(name))
            {
                throw new System.ArgumentNullException(nameof(name));
            }

            Name = name;
            Type = type;
            IsShared = isShared;
            IsEncrypted = isEncrypted;
        }

        #endregion

        #region Helper methods

        public static bool IsDataSourceTypeNav(DataSourceType type)
        {
            return type == DataSourceType.Navision
                || type == DataSourceType.NavModernDeployment
                || type == DataSourceType.NavisionSql
                || type == DataSourceType.NavisionOdbc
                || type == DataSourceType.NavWebServices;
        }

        public static bool IsDataSourceTypeBusinessCentral(DataSourceType type)
        {
            return type == DataSourceType.BusinessCentral
                || type == DataSourceType.BusinessCentralOnline
                || type == DataSourceType.NavBusinessCentral
                || type == DataSourceType.NavBusinessCentralOnline;
        }

        /// <summary>
        /// Overlaps the other checks: of its three values, one is in the first check and two are in
        /// the second, so one type can pass more than one of these tests.
        /// </summary>
        public static bool IsDataSourceTypeNavBusinessCentralWebServices(DataSourceType type)
        {
            return type == DataSourceType.NavBusinessCentral
                || type == DataSourceType.NavBusinessCentralOnline
                || type == DataSourceType.NavWebServices;
        }

        public static bool IsDataSourceTypeGp(DataSourceType type)
        {
            return type == DataSourceType.GreatPlains
                || type == DataSourceType.GreatPlainsOdata;
        }

        /// <summary>
        /// Returns a new encrypted copy, or this same instance when it is already encrypted. The
        /// original is not changed.
        /// </summary>
        public DataSourceSettings Encrypt()
        {
            return ToggleEncryption(true);
        }

        public DataSourceSettings Decrypt()
        {
            return ToggleEncryption(false);
        }

        /// <summary>
        /// Encrypts one setting in place, ignoring that setting's IsEncrypted flag and the object's
        /// own state. A name that is not in Settings makes the keyed lookup throw
        /// KeyNotFoundException.
        /// </summary>
        public void EncryptASpecificSettingByName(string settingName)
        {
            Settings[settingName].Value.Value = Settings[settingName].Value.Value.Encrypt(EncryptionKey);
        }

        /// <summary>
        /// Goes through the constructor, so the clone keeps IsEncrypted. Each setting is copied
        /// with its own Clone, and each collection is rebuilt under the same name with cloned
        /// values, so the copy gets its own dictionaries and collections.
        /// </summary>
        public DataSourceSettings Clone()
        {
            DataSourceSettings clone = new DataSourceSettings(Name, Type, IsShared, IsEncrypted)
            {
                Id = Id,
                IsDefault = IsDefault,
                IsRunningInServiceTier = IsRunningInServiceTier,
                ImpersonationUsername = ImpersonationUsername,
                ImpersonationPassword = ImpersonationPassword,
                ImpersonationDomain = ImpersonationDomain
            };

            foreach (var setting in Settings)
            {
                clone.Settings.Add(setting.Clone());
            }

            foreach (SettingCollection<string> collection in SettingCollections)
            {
                SettingCollection<string> clonedCollection = new SettingCollection<string>(collection.Name);

                foreach (Setting<string> setting in collection.Values)
                {
                    clonedCollection.Values.Add(setting.Clone());
                }

                clone.SettingCollections.Add(clonedCollection);
            }

            return clone;
        }

        /// <summary>
        /// Two instances match on runtime type and Id alone. Two unsaved instances whose Id is null
        /// also compare equal.
        /// </summary>
        public override bool Equals(object obj)
        {
            if (obj == null || GetType() != obj.GetType())
            {
                return false;
            }

            DataSourceSettings comparedValue = (DataSourceSettings)obj;

            return Id == comparedValue.Id;
        }

        public override int GetHashCode()
        {
            // A null Id hashes to 0, consistent with Equals treating null Ids as equal.
            return Id.GetHashCode();
        }

        #endregion

        #region Encryption

        private DataSourceSettings ToggleEncryption(bool encrypt)
        {
            // Acts only when the requested state differs: encrypting a plain object or decrypting
            // an encrypted one. Any other call returns this instance.
            if ((encrypt && !IsEncrypted) || ((!encrypt && IsEncrypted)))
            {
                // Works on a clone, so the caller's object keeps its values and its state.
                DataSourceSettings datasource = Clone();

                ToggleSettingEncryption(encrypt, datasource.Settings);
                ToggleImpersonationEncryption(encrypt, datasource);
                foreach (SettingCollection<string> collection in datasource.SettingCollections)
                {
                    ToggleSettingEncryption(encrypt, collection.Values);
                }

                // Clone copied the old flag, so it is flipped here after the values are converted.
                datasource.IsEncrypted = !IsEncrypted;

                return datasource;
            }
            else
            {
                return this;
            }
        }

        /// <summary>
        /// Converts the dictionary it is given in place. Settings whose own IsEncrypted flag is
        /// false, or whose value is null, are left as they are.
        /// </summary>
        private void ToggleSettingEncryption(bool encrypt, SettingDictionary<string> settings)
        {
            foreach (Setting<string> setting in settings)
            {
                if (setting.Value.Value != null && setting.IsEncrypted)
                {
                    if (encrypt)
                    {
                        setting.Value.Value = setting.Value.Value.Encrypt(EncryptionKey);
                    }
                    else
                    {
                        setting.Value.Value = setting.Value.Value.Decrypt(EncryptionKey);
                    }
                }
            }
        }

        /// <summary>
        /// Unlike settings, all three impersonation fields are converted with no per-field flag.
        /// Null fields stay null through the ?. operator.
        /// </summary>
        private void ToggleImpersonationEncryption(bool encrypt, DataSourceSettings settings)
        {
            if (encrypt)
            {
                settings.ImpersonationPassword = settings.ImpersonationPassword?.Encrypt(EncryptionKey);
                settings.ImpersonationUsername = settings.ImpersonationUsername?.Encrypt(EncryptionKey);
                settings.ImpersonationDomain = settings.ImpersonationDomain?.Encrypt(EncryptionKey);
            }
            else
            {
                settings.ImpersonationPassword = settings.ImpersonationPassword?.Decrypt(EncryptionKey);
                settings.ImpersonationUsername = settings.ImpersonationUsername?.Decrypt(EncryptionKey);
                settings.ImpersonationDomain = settings.ImpersonationDomain?.Decrypt(EncryptionKey);
            }
        }

        #endregion
    }
}
