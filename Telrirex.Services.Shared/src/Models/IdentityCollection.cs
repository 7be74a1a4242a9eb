namespace Telrirex.Services.Shared.Models
{
    #region Using Directives

    using System;
    using System.Collections;
    using System.Collections.Generic;
    using System.Linq;
    using System.Reflection;
    using System.Runtime.Serialization;

    #endregion

    [Obfuscation(Exclude = true)]
    [DataContract(Name = "IdentityCollection", Namespace = "https://BelroTia/PrinoRio/Schemas/2015/3")]
    internal class IdentityCollection : IEnumerable<Identity>, IExtensibleDataObject
    {
        #region Properties

        /// <summary>
        /// Returns the identities in this collection that are users.
        /// </summary>
        /// <value>
        /// Sequence of the users in this object.
        /// </value>
        public IEnumerable<Identity> Users
        {
	        // Filters lazily on every enumeration, so the result reflects later Add or Remove
	        // calls and is recomputed each time it is read.
	        get { return Identities.Where(i => i.Type == IdentityType.User); }
        }

        /// <summary>
        /// Returns the identities in this collection that are groups.
        /// </summary>
        /// <value>
        /// Sequence of the groups in this object.
        /// </value>
        public IEnumerable<Identity> Groups
		{
			get { return Identities.Where(g => g.Type == IdentityType.Group); }
        }

		public IEnumerable<Guid> UserUuids
		{
			get
			{
				return Users.Select(user => user.Uuid);
			}
		}

		public IEnumerable<long> UserIds
		{
			get
			{
				// UserIds reads Id.Value, so enumerating it throws InvalidOperationException if
				// any user's Id has no value; group Ids are never read here.
				return Users.Select(user => user.Id.Value);
			}
		}

		public IEnumerable<Guid> GroupUuids
		{
			get
			{
				return Groups.Select(g => g.Uuid);
			}
		}

		#endregion

		#region Implementation of IEnumerable

        /// <summary>
        /// Returns an enumerator that iterates through the collection.
        /// </summary>
        /// <returns>
        /// A <see cref="T:System.Collections.Generic.IEnumerator`1"/> that can be used to iterate through the collection.
        /// </returns>
        public IEnumerator<Identity> GetEnumerator()
        {
            return Identities.GetEnumerator();
        }

        /// <summary>
        /// Returns an enumerator that iterates through a collection.
        /// </summary>
        /// <returns>
        /// An <see cref="T:System.Collections.IEnumerator"/> object that can be used to iterate through the collection.
        /// </returns>
        IEnumerator IEnumerable.GetEnumerator()
        {
            return GetEnumerator();
        }

        #endregion

        #region Implementation of IExtensibleDataObject

        /// <summary>
        /// Gets or sets the structure that contains extra data.
        /// </summary>
        /// <returns>
        /// An <see cref="T:System.Runtime.Serialization.ExtensionDataObject"/> object that contains data that is not recognized as belonging to the data contract.
        public ExtensionDataObject ExtensionData { get; set; }

        #endregion

        #region Constructors

        /// <summary>
        /// Initializes a new empty instance of the IdentityCollection object.
        /// </summary>
        public IdentityCollection()
        {
            // Deserialization does not run this constructor, so Identities is only guaranteed
            // non-null for objects built in code; it is set from the serialized member otherwise.
            Identities = new List<Identity>();
        }

        /// <summary>
        /// Initializes a new instance of the IdentityCollection
        /// object with a pre-existing collection of identities.
        /// </summary>
        /// <param name="identities">Pre-existing collection, required.</param>
        public IdentityCollection(IEnumerable<Identity> identities) : this()
        {
            // Chains to the default constructor first so the list exists before AddRange; a null
            // argument throws ArgumentNullException from List.AddRange.
            Identities.AddRange(identities);
        }

        #endregion

        #region Other methods

        /// <summary>
        /// Adds an object to the end of the collection.
        /// </summary>
        /// <param name="identity">The object to be added to the end of the collection.</param>
        public void Add(Identity identity)
        {
            Identities.Add(identity);
        }

        /// <summary>
        /// Adds the elements of the specified collection to the end of the collection.
        /// </summary>
        /// <param name="identities">The collection whose elements should be added to the end of the collection; required.</param>
        public void AddRange(IEnumerable<Identity> identities)
        {
            Identities.AddRange(identities);
        }

        /// <summary>
        /// Removes the first occurrence of a specific object from the collection.
        /// </summary>
        /// <param name="identity">The object to remove from the collection.</param>
        public void Remove(Identity identity)
        {
            // Removes only the first match found by Identity.Equals; duplicates added earlier stay
            // in the collection.
            Identities.Remove(identity);
        }

        /// <summary>
        /// Removes the element at the specified index of the collection.
        /// </summary>
        /// <param name="index">The zero-based index of the element to remove.</param>
        public void RemoveAt(int index)
        {
            Identities.RemoveAt(index);
        }

        /// <summary>
        /// Removes all the elements that match the conditions defined by the specified predicate.
        /// </summary>
        /// <param name="match">Required, the <see cref="T:System.Predicate`1"/> delegate that defines the conditions of the elements to remove.</param>
        public void RemoveAll(Predicate<Identity> match)
        {
            Identities.RemoveAll(match);
        }

        /// <summary>
        /// Removes a range of elements from the <see cref="T:System.Collections.Generic.List`1"/>.
        /// </summary>
        /// <param name="index">The zero-based starting index of the range of elements to remove.</param>
        /// <param name="count">The number of elements to remove.</param>
        public void RemoveRange(int index, int count)
        {
            Identities.RemoveRange(index, count);
        }

        /// <summary>
        /// Determines whether an element is in the <see cref="T:System.Collections.Generic.List`1"/>.
        /// </summary>
        /// <param name="identity">The object to locate in the <see cref="T:System.Collections.Generic.List`1"/>. 
        /// The value can be null for reference types.</param>
        /// <returns>
        /// true if item is found in the <see cref="T:System.Collections.Generic.List`1"/>; otherwise, false.
        /// </returns>
        public bool Contains(Identity identity)
        {
            return Identities.Contains(identity);
        }

        #endregion

        #region Properties

        /// <summary>
        /// The private list is the only serialized member; Users, Groups and the id sequences are
        /// derived from it and are not part of the contract.
        /// </summary>
        [DataMember]
        private List<Identity> Identities { get; set; }

        #endregion
    }
}
