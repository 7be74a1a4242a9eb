/*
 * Binds a filter value to a NavFieldInfo, writes it as an XML element keyed by field number, and
 * treats two filters as equal when their fields are equal, whatever their values.
 */
using System;
using System.Xml.Linq;
using GartaDex;

namespace Telrirex.Data.Nav;

class NavFilterInfo<T> : FilterInfo<T>, IEquatable<NavFilterInfo<T>> {
    const string XmlFieldAttribute = "field";
    const string XmlValueAttribute = "value";

    public NavFieldInfo Field { get; }

    public bool Parsed { get; set; }

    public NavFilterInfo(NavFieldInfo field, T filter, bool upperLimitRequired = false)
        : base(field, filter, upperLimitRequired) {
        this.Field = field;
    }

    /// <summary>
    /// Both arguments are required; empty strings are rejected with the same ArgumentNullException
    /// as null.
    /// </summary>
    public XElement ToElement(string name, string namespaceName) {

        if (string.IsNullOrEmpty(name)) {
            throw new ArgumentNullException("name");
        }

        if (string.IsNullOrEmpty(namespaceName)) {
            throw new ArgumentNullException("namespaceName");
        }

        // Produces an element such as <name field="12" value="..."/>, with the field's Number
        // rather than its name.
        return new(XName.Get(name, namespaceName), new XAttribute(XmlFieldAttribute, this.Field.Number), new XAttribute(XmlValueAttribute, this.Value));
    }

    /// <summary>
    /// Only the field is compared, so filters with different values on the same field are equal.
    /// </summary>
    public bool Equals(NavFilterInfo<T> other) {
        if (ReferenceEquals(this, other)) {
            return true;
        }

        return this.Field.Equals(other?.Field);
    }

    public override bool Equals(object obj) {
        var other = obj as NavFilterInfo<T>;

        if (other == null) {
            return false;
        }

        return this.Equals(other);
    }

    /// <summary>
    /// Hashes the field alone to stay consistent with Equals.
    /// </summary>
    public override int GetHashCode() {
        return this.Field.GetHashCode();
    }
}
