using System.Reflection;
using System.Runtime.Serialization;

namespace Telrirex.Services.Shared.Models
{
    /// <summary>
    /// A name, a value of type T and an optional role, keyed per member in chart option lists.
    /// </summary>
    [Obfuscation(Exclude = true)]
    [DataContract(Name = "MemberOptionOf", Namespace = "https://BelroTia/PrinoRio/Schemas/2015/3")]
    internal class MemberOption<T> : IExtensibleDataObject
    {
        #region Properties
        #region Public Properties
        [DataMember(Name = "name")]
        public string Name { get; set; }

        [DataMember(Name = "value")]
        public T Value { get; set; }

        [DataMember(Name = "role")]
        public int? Role { get; set; }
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
        #region Public Methods
        /// <summary>
        /// Value equality on Name, Value and Role, where null matches only null.
        /// </summary>
        public override bool Equals(object obj)
        {
            if (obj == null || GetType() != obj.GetType()) return false;

            var other = (MemberOption<T>)obj;

            if (Name != other.Name) return false;

            if (Value == null && other.Value != null)
                return false;
            if (Value != null && !Value.Equals(other.Value))
                return false;

            if (!Role.HasValue && other.Role != null)
                return false;
            if (Role.HasValue && !Role.Equals(other.Role))
                return false;

            return true;
        }
        #endregion
        #region Internal Methods
        /// <summary>
        /// Name and Value are hashed without a null check, so a null Name, or a null reference-type
        /// Value, throws here.
        /// </summary>
        public override int GetHashCode()
        {
            // we assume there cant be duplicates in collections
            // otherwise we might get two objects with same hash code which are unequal
            var hashcode = 0;

            hashcode ^= Name.GetHashCode();
            hashcode ^= Value.GetHashCode();
            hashcode ^= Role.GetHashCode();

            return hashcode;
        }
        #endregion
        #endregion
    }
}
