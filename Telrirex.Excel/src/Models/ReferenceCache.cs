using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml.Linq;

using Telrirex.Excel.Models;
using GartaDex;

namespace Telrirex.Excel.Models
{
    /// <summary>
    /// Provides a cache of references by identifier.
    /// </summary>
    internal class ReferenceCache
    {
        #region Constants

        public const string XmlStartElement = "referenceCache";

        #endregion Constants

        #region Properties

        /// <summary>
        /// Keys are the ids that Add hands out and that LayoutElementInfo.ReferenceIds refers to.
        /// </summary>
        private Dictionary<int, Reference> References { get; set; }
        private int NextId { get; set; }

        #endregion Properties

        #region Constructors

        /// <summary>
        /// Default constructor.
        /// </summary>
        public ReferenceCache()
        {
            References = new Dictionary<int, Reference>();
            NextId = 0;
        }

        #endregion Constructors

        #region LoadXml

        /// <summary>
        /// Create a ReferenceCache from an XElement.
        /// </summary>
        /// <param name="element">Element to create from.</param>
        /// <returns>The new ReferenceCache.</returns>
        public static ReferenceCache LoadXml(XElement element)
        {
            if (element == null)
            {
                throw new ArgumentNullException("element");
            }

            ReferenceCache referenceCache = new ReferenceCache();

            foreach (XElement referenceElement in element.Elements(
                XName.Get(Reference.XmlStartElement, LayoutElementInfo.XmlSnippetNamespace)))
            {
                // id is an attribute
                XAttribute idAttribute = referenceElement.Attribute(Reference.XmlIdAttribute);
                if (idAttribute != null)
                {
                    int id = 0;
                    if (Int32.TryParse(idAttribute.Value, out id))
                    {
                        // Dictionary.Add throws on a duplicate id, and an element with a missing
                        // or non-integer id is skipped.
                        referenceCache.References.Add(id, Reference.LoadXml(referenceElement));
                        referenceCache.NextId = Math.Max(referenceCache.NextId, id + 1);
                    }
                }
            }

            return referenceCache;
        }

        #endregion LoadXml

        #region Add

        /// <summary>
        /// Add a reference to the cache.
        /// </summary>
        /// <param name="reference">The reference to add.</param>
        /// <returns>The reference identifier.</returns>
        public int Add(Reference reference)
        {
            // LoadXml sets NextId past the highest loaded id, so calling Add on a loaded cache
            // does not overwrite loaded entries.
            this.References[this.NextId] = reference;
            int returnValue = this.NextId;
            this.NextId++;

            return returnValue;
        }
        #endregion Add

        #region GetReferencesAt

        /// <summary>
        /// Convert identifiers to references.
        /// </summary>
        /// <param name="ids">The reference identifiers.</param>
        /// <returns>The corresponding references.</returns>
        public Reference[] GetLocationsAt(params int[] ids)
        {
            if (ids == null)
            {
                throw new ArgumentNullException("ids");
            }

            List<Reference> returnValue = new List<Reference>();

            foreach (int id in ids)
            {
                if (!References.ContainsKey(id))
                {
                    // One unknown id fails the whole call, and no partial result is returned.
                    throw new ArgumentOutOfRangeException("ids");
                }
                returnValue.Add(References[id]);
            }

            return returnValue.ToArray();
        }
        #endregion GetReferencesAt

        #region UpdateLocation
        public void UpdateLocations(Location origin)
        {

            // Modify the location of each absolute reference
            Array referenceKeys = References.Keys.ToArray();
            foreach (int key in referenceKeys)
            {
                // The value is a struct copy, so it has to be stored back after the change.
                Reference reference = References[key];

                Location temporary = reference.Location;
                // Only unnamed references are moved; named ones keep their location.
                if (string.IsNullOrEmpty(reference.Name))
                {
                    // The origin's start offsets both corners, so a reference at (1,2)-(3,4) with
                    // origin start (10,20) ends up at (11,22)-(13,24) on the origin's grid.
                    reference.Location = new Location(origin.GridIndex,
                        temporary.Start.X + origin.Start.X,
                        temporary.Start.Y + origin.Start.Y,
                        temporary.End.X + origin.Start.X,
                        temporary.End.Y + origin.Start.Y);
                }

                References[key] = reference;
            }
        }
        #endregion UpdateLocation
        #region ToElement

        /// <summary>
        /// Convert a this ReferenceCache to an XElement.
        /// </summary>
        /// <returns>The XElement representation of this ReferenceCache.</returns>
        public XElement ToElement()
        {
            return
                new XElement(XName.Get(XmlStartElement, LayoutElementInfo.XmlSnippetNamespace),
                    from KeyValuePair<int, Reference> reference in References
                    select reference.Value.ToElement(reference.Key));
        }

        #endregion ToElement

        #region Equals

        /// <summary>
        /// Compare this to another object.
        /// </summary>
        /// <param name="obj">The object to compare this to.</param>
        /// <returns>True if the two objects are the same.</returns>
        public override bool Equals(object obj)
        {
            if (obj == null || GetType() != obj.GetType())
            {
                return false;
            }

            ReferenceCache current = (ReferenceCache)obj;

            // The cache is compared by its set of values, and ids are ignored; duplicate values
            // can make two caches compare equal when their contents differ.
            if (this.References.Count != current.References.Count)
            {
                return false;
            }

            foreach (Reference foo in this.References.Values)
            {
                if ( !current.References.ContainsValue(foo) )
                {
                    return false;
                }
            }

            return true;
        }

        /// <summary>
        /// Compute the hash code.
        /// </summary>
        /// <returns>The hash code.</returns>
        public override int GetHashCode()
        {
            int hashCode = 0;

            foreach (Reference reference in this.References.Values)
            {
                hashCode ^= reference.GetHashCode();
            }

            return hashCode;
        }

        #endregion Equals
    }
}
