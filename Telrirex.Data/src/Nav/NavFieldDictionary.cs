/*
 * Keeps schema fields indexed by their integer Number alongside the base's case-insensitive name
 * lookup. String lookups first try the base by name and then fall back to a leading integer in the
 * text, so "12 Amount" finds field 12. Registering with the base and clearing the cached sorted
 * list both happen inside AddEntry's value factory for the number dictionary. Enumeration switches
 * to the number-sorted list when the two stores disagree in size.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Runtime.Serialization;
using GartaDex;

namespace Telrirex.Data.Nav;

[DataContract]
[KnownType(typeof(NavFieldInfo))]
[Obfuscation(Exclude = true)]
class NavFieldDictionary : FieldDictionary {
    /// <summary>
    /// Number-to-field map; Count is taken from it.
    /// </summary>
    [DataMember]
    LargeDictionary<int, NavFieldInfo> myFieldNumberDictionary;

    /// <summary>
    /// Fields ordered by NavFieldInfo.CompareTo; null until first needed or after an add.
    /// </summary>
    [DataMember]
    List<NavFieldInfo> mySortedFields;

    [DataMember]
    object SortedFieldLock { get; set; } = new();

    public NavFieldInfo this[int number] {
        get {
            if (this.FieldNumberDictionary.TryGetValue(number, out var field)) {
                return field;
            }

            // Unknown numbers throw with the number as the message text rather than returning
            // null.
            throw new InvalidFieldException(number.ToString());
        }
    }

    /// <summary>
    /// Tries the name first, then the leading number; a null id skips both and throws
    /// InvalidFieldException.
    /// </summary>
    public new NavFieldInfo this[string fieldId] {
        get {
            if (fieldId != null) {
                if (base.TryGetSchemaObject(fieldId, out FieldInfo field)) {
                    return (NavFieldInfo)field;
                }

                if (this.TryParseFieldNumber(fieldId, out var number)) {
                    return this[number];
                }
            }

            throw new InvalidFieldException(fieldId);
        }
    }

    public override int Count => this.FieldNumberDictionary.Count;

    /// <summary>
    /// Created on first access, so the dictionary is usable even while this field is null.
    /// </summary>
    protected LargeDictionary<int, NavFieldInfo> FieldNumberDictionary => myFieldNumberDictionary ?? (myFieldNumberDictionary = new LargeDictionary<int, NavFieldInfo>());

    List<NavFieldInfo> SortedFields {
        get {
            if (mySortedFields == null) {
                lock (SortedFieldLock) {
                    if (mySortedFields == null) {
                        // Sorted via NavFieldInfo.CompareTo and cached until another field is
                        // added.
                        var fields = new List<NavFieldInfo>(FieldNumberDictionary.Values);
                        fields.Sort();
                        mySortedFields = fields;
                    }
                }
            }

            return mySortedFields;
        }
    }

    /// <summary>
    /// Field names are compared ignoring case under the current culture.
    /// </summary>
    public NavFieldDictionary(IEnumerable<FieldInfo> fields) : base(fields, StringComparer.CurrentCultureIgnoreCase) {
    }

    public virtual bool Contains(int number) {
        return this.FieldNumberDictionary.ContainsKey(number);
    }

    public bool Contains(NavFieldInfo field) {
        return field != null && this.FieldNumberDictionary.ContainsKey(field.Number);
    }

    public virtual bool TryGetSchemaObject(int number, out NavFieldInfo field) {
        return this.FieldNumberDictionary.TryGetValue(number, out field);
    }

    /// <summary>
    /// Delegates to the FieldInfo overload, which runs Contains and then the indexer, so a lookup
    /// resolves the id twice.
    /// </summary>
    public virtual bool TryGetSchemaObject(string fieldId, out NavFieldInfo field) {
        field = null;
        if (this.TryGetSchemaObject(fieldId, out FieldInfo f)) {
            field = (NavFieldInfo)f;
            return true;
        }

        return false;
    }

    /// <summary>
    /// Null or empty ids are never found.
    /// </summary>
    public override bool Contains(string fieldId) {
        if (!string.IsNullOrEmpty(fieldId)) {
            if (!base.Contains(fieldId)) {
                // Falls back to the leading field number when the text parses as one.
                return this.TryParseFieldNumber(fieldId, out var number) && this.Contains(number);
            }

            return true;
        }

        return false;
    }

    public override bool TryGetSchemaObject(string fieldId, out FieldInfo field) {
        field = null;
        if (this.Contains(fieldId)) {
            field = this[fieldId];
            return true;
        }

        return false;
    }

    /// <summary>
    /// The counts differ when the base and number stores disagree, and then the fields are listed
    /// in number-sorted order instead of the base's order.
    /// </summary>
    public override IEnumerator<FieldInfo> GetEnumerator() {
        if (FieldNumberDictionary.Count != this.SortedDictionary.Count) {
            return SortedFields.GetEnumerator();
        }

        return base.GetEnumerator();
    }

    protected override void AddEntry(FieldInfo field) {
        var navField = (NavFieldInfo)field;
        // The factory registers the field with the base and drops the sorted cache, so both happen
        // only when TryAdd invokes it for this number.
        FieldNumberDictionary.TryAdd(navField.Number, () => {
            base.AddEntry(navField);
            mySortedFields = null;
            return navField;
        });
    }

    /// <summary>
    /// Only the text before the first space is parsed: "12 Amount" and "12" give 12, while "Amount"
    /// fails; callers rule out null before calling.
    /// </summary>
    bool TryParseFieldNumber(string fieldId, out int number) {
        return int.TryParse(fieldId.Split(' ')[0], out number);
    }
}
