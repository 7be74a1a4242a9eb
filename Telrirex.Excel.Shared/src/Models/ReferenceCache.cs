using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml.Linq;
using GartaDex;
using static GartaDex.Extensions;

namespace Telrirex.Excel.Shared.Models
{
    /// <summary>
    /// Holds cell references keyed by integer id and round-trips them through XML in the snippets
    /// namespace.
    /// </summary>
    internal class ReferenceCache
    {
        /// <summary>
        /// Ids are unique keys; a duplicate id read by LoadXml makes Dictionary.Add throw.
        /// </summary>
        private Dictionary<int, Reference> References { get; }
        /// <summary>
        /// Next id that Add hands out; starts at 0 and is not advanced by LoadXml.
        /// </summary>
        private int NextId { get; set; }

        public const string XmlStartElement = "referenceCache";

        public ReferenceCache()
        {
            References = new Dictionary<int, Reference>();
            NextId = 0;
        }

        /// <summary>
        /// Builds a cache from XML; references without an id attribute or with a non-integer id are
        /// skipped without error.
        /// </summary>
        public static ReferenceCache LoadXml(XElement element)
        {
            if (element == null)
            {
                throw new ArgumentNullException(nameof(element));
            }
            var referenceCache = new ReferenceCache();
            // Only direct children in the snippets namespace are read, so un-namespaced reference
            // elements are ignored.
            var references =
                element.Elements(XName.Get("reference", "http://www.vendor.example/snippets.ns"));
            foreach (var reference in references)
            {
                var idAttribute = reference.Attribute("id");
                int id;
                // A duplicate id in the XML makes Add throw ArgumentException rather than
                // overwrite.
                if (idAttribute != null && int.TryParse(idAttribute.Value, out id))
                {
                    referenceCache.References.Add(id, Reference.LoadXml(reference));
                }
            }
            return referenceCache;
        }

        /// <summary>
        /// Adds new reference to collection and increments Id.
        /// </summary>
        /// <param name="reference">Reference to be added.</param>
        /// <returns>Id of added Reference.</returns>
        public int Add(Reference reference)
        {
            // Ids that LoadXml already filled are skipped, so no loaded reference is overwritten. For
            // example, after loading ids 0 and 1, the first Add uses id 2.
            while (References.ContainsKey(NextId))
            {
                NextId++;
            }
            References[NextId] = reference;
            int returnValue = NextId;
            // Ids are handed out in order 0, 1, 2 and so on; they are never reused within this
            // instance.
            NextId++;
            return returnValue;
        }

        /// <summary>
        /// Gets the locations of the requested ids.
        /// </summary>
        /// <param name="ids">List of Ids that need to be looked up.</param>
        /// <returns>Array of References.</returns>
        public Reference[] GetLocationsAt(params int[] ids)
        {
            if (ids == null) throw new ArgumentNullException(nameof(ids));

            var locations = new List<Reference>();
            foreach (var id in ids)
            {
                // Any unknown id fails the whole lookup, and no partial result is returned.
                if (!References.ContainsKey(id)) throw new ArgumentOutOfRangeException(nameof(ids));
                locations.Add(References[id]);
            }
            return locations.ToArray();
        }

        /// <summary>
        /// Updates each Reference location by the origin of the parent location.
        /// </summary>
        /// <param name="origin">Location of parent element.</param>
        public void UpdateLocations(Location origin)
        {
            // Keys are copied to an array first because the loop writes back into the dictionary.
            foreach (var referenceId in References.Keys.ToArray())
            {
                var reference = References[referenceId];
                var location = reference.Location;
                // Named references keep their absolute location; only unnamed ones are shifted by
                // the origin and moved onto its grid. For example, with origin start (2,3), a
                // location running from (1,1) to (4,5) becomes one running from (3,4) to (6,8).
                if (String.IsNullOrEmpty(reference.Name))
                {
                    reference.Location = new Location(
                        origin.GridIndex, 
                        location.Start.X + origin.Start.X, 
                        location.Start.Y + origin.Start.Y, 
                        location.End.X + origin.Start.X, 
                        location.End.Y + origin.Start.Y);
                }
                // Writing the reference back matters if Reference is a value type; if it is a
                // class, this line reassigns the same object.
                References[referenceId] = reference;
            }
        }

        /// <summary>
        /// Produces the element from the ReferenceCache.
        /// </summary>
        /// <returns>The element representing the ReferenceCache</returns>
        public XElement ToElement()
        {
            // The dictionary key is written as the element's id, so LoadXml restores the same ids.
            return new XElement(
                XName.Get(XmlStartElement, "http://www.vendor.example/snippets.ns"),
                References.Cast<KeyValuePair<int, Reference>>()
                    .Select(reference => reference.Value.ToElement(reference.Key)));
        }

        /// <inheritdoc />
        public override bool Equals(object obj)
        {
            // Compares by exact runtime type, so a subclass instance is never equal to this one.
            if (obj == null || this.GetType() != obj.GetType())
            {
                return false;
            }
            var otherCache = (ReferenceCache)obj;
            if (References.Count != otherCache.References.Count)
            {
                return false;
            }
            // Compares the sets of values and ignores ids, so two caches holding the same
            // references under different ids count as equal.
            foreach (var reference in References.Values)
            {
                if (!otherCache.References.ContainsValue(reference))
                {
                    return false;
                }
            }
            return true;
        }

        /// <inheritdoc />
        public override int GetHashCode()
        {
            // XOR of the value hashes keeps the hash independent of order and of ids, in line with
            // Equals. Two equal values cancel out.
            int resultHash = 0;
            foreach (var reference in References.Values)
            {
                resultHash ^= reference.GetHashCode();
            }
            return resultHash;
        }
    }
}
