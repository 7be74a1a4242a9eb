/*
 * A read-only ordered list of key fields. It can compare itself element by element with another
 * list, write itself as XML with one child per field number, and show its captions joined by
 * commas.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Runtime.Serialization;
using System.Text;
using System.Xml.Linq;
using GartaDex;

namespace Telrirex.Data.Nav
{	
	[DataContract]
	[Obfuscation(Exclude = true)]	// do not obfuscate as this class is serialzed as part of the data transfer
	internal class NavKeyFieldCollection : ReadOnlyCollectionBase<NavFieldInfo>
	{
		private const string XmlFieldElement = "field";
		private const string XmlFieldIdAttribute = "id";

        public NavKeyFieldCollection(IEnumerable<NavFieldInfo> fields) : base(fields) { }

		/// <summary>
		/// The comparison is order-sensitive: the same fields in a different order are unequal. A
		/// null list or a different count returns false before any element is compared.
		/// </summary>
		public bool Equals(IList<NavFieldInfo> fields)
		{
            if (fields == null)
            {
                return false;
            }
			
			if (Count != fields.Count)
			{
				return false;
			}
			for (int i = 0; i < Count; i++)
			{
				if (!this[i].Equals(fields[i]))
				{
					return false;
				}
			}
			return true;
		}

        public XElement ToElement(string name, string namespaceName)
        {
            if (string.IsNullOrEmpty(name))
            {
                throw new ArgumentNullException(nameof(name));
            }
            if (string.IsNullOrEmpty(namespaceName))
            {
                throw new ArgumentNullException(nameof(namespaceName));
            }

            // Each field becomes one child element in the fixed field namespace, with its number
            // in the id attribute, while the outer element takes the caller's name and namespace.
            // For example, fields 1 and 5 give two children with id 1 and id 5.
            return new XElement(XName.Get(name, namespaceName),
                                from field in List
                                select new XElement(XName.Get(XmlFieldElement, "http://www.belrotia.com/jet.data.nav"),
                                                    new XAttribute(XmlFieldIdAttribute, field.Number)));
        }

        /// <summary>
        /// Joins the captions with commas, so No. and Name give No.,Name. An empty collection gives
        /// an empty string, because the trailing comma is removed only when Count is above zero.
        /// </summary>
        public override string ToString()
       {
           StringBuilder strBuilder = new StringBuilder();
           foreach (NavFieldInfo field in this)
           {
               strBuilder.Append(field.Caption);
               strBuilder.Append(",");
           }
           //remove the ending comma
           if (Count > 0)
           {
               strBuilder.Remove(strBuilder.Length - 1, 1);
           }
            return strBuilder.ToString();
       }
	}
}
