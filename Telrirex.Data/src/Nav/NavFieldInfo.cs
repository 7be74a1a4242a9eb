/*
 * Describes one field of a Nav table: its number, type, class, length, enablement, option strings
 * and the format used when it is shown as text. The calc formula, calc table, used fields and
 * table relations stay null until a getter raises FieldDetailsRequested, and a handler fills them
 * through LoadDetails; dimension-class fields are created already filled. The option helpers
 * convert between ordinals and option names, reading either a comma list or a JSON enum string.
 * Equality, hashing and ordering use the number, name and caption, which is how NavFieldDictionary
 * keys its fields and sorts its enumeration.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Reflection;
using System.Runtime.Serialization;
using Telrirex.Data.Shared.Nav;
using GartaDex;

namespace Telrirex.Data.Nav;

/// <summary>
/// Field of a Nav table; calc formula, used fields, relations and calc table load together on first
/// access via FieldDetailsRequested.
/// </summary>
[DataContract]
[DebuggerDisplay("No.={Number}, Name={Name}, Caption={Caption}, Type={Type}, Class={Class}")]
[Obfuscation(Exclude = true)]
class NavFieldInfo : FieldInfo, IComparable<NavFieldInfo> {
    /// <summary>
    /// Set only by the constructor; NavFieldDictionary keys on this number, and GetHashCode uses it
    /// alone.
    /// </summary>
    [DataMember]
    int myNumber;

    [DataMember]
    int myLength;

    [DataMember]
    NavFieldType myType;

    [DataMember]
    NavFieldClass myClass;

    [DataMember]
    NavTableRelationCollection myTableRelations;

    [DataMember]
    NavUsedFieldCollection myUsedFields;

    [DataMember]
    NavCalcFormulaCollection myCalcFormula;

    [DataMember]
    string myCalcFormulaTable;

    /// <summary>
    /// All four detail getters share this lock. A second thread reading any detail waits while the
    /// first load runs, then finds the value filled instead of raising the event again.
    /// </summary>
    [DataMember]
    object FieldDetailsLock { get; set; } = new();

    public event EventHandler<EventArgs> FieldDetailsRequested;

    public int Number => myNumber;

    public NavFieldType Type => myType;

    public NavFieldClass Class => myClass;

    public int Length {
        get => myLength;
        set => myLength = value;
    }

    /// <summary>
    /// The getter turns a null back into an empty string. Data contract deserialization does not
    /// run field initializers, so this field can arrive null.
    /// </summary>
    [DataMember]
    string myOptionString =string.Empty;

    public string OptionString {
        get => myOptionString ?? (myOptionString = string.Empty);
        set => myOptionString = value;
    }

    [DataMember]
    string myOptionStringCaption = string.Empty;

    /// <summary>
    /// The fallback is written into the field, so a caption taken from OptionString keeps that
    /// value even if OptionString is changed later.
    /// </summary>
    public string OptionStringCaption {
        get {
            if (string.IsNullOrEmpty(myOptionStringCaption)) {
                // An empty caption falls back to the option string and is then stored.
                myOptionStringCaption = OptionString;
            }

            return myOptionStringCaption;
        }

        set => myOptionStringCaption = value;
    }

    [DataMember]
    bool myEnabled = true;

    public bool Enabled {
        get => myEnabled;
        set => myEnabled = value;
    }

    /// <summary>
    /// Chooses what ToString returns. The constructor starts it at Caption.
    /// </summary>
    [DataMember]
    public NavSchemaObjectDropFormat DropFormat { get; set; }

    public NavCalcFormulaCollection CalcFormula {
        get {
            // Each getter raises the same details event under one shared lock; a handler is
            // expected to call LoadDetails, which fills all four.
            if (myCalcFormula == null) {
                lock (FieldDetailsLock) {
                    if (myCalcFormula == null) {
                        this.OnFieldDetailsRequested(new());
                    }
                }
            }

            return myCalcFormula;
        }

        private set => myCalcFormula = value;
    }

    public string CalcFormulaTable {
        get {
            // Null means "not loaded yet" and empty means "loaded, no table". Unlike the other
            // three details, this setter is public.
            if (myCalcFormulaTable == null) {
                lock (FieldDetailsLock) {
                    if (myCalcFormulaTable == null) {
                        this.OnFieldDetailsRequested(new());
                    }
                }
            }
            return myCalcFormulaTable;
        }

        set => myCalcFormulaTable = value;
    }

    public NavUsedFieldCollection UsedFields {
        get {
            if (myUsedFields == null) {
                lock (FieldDetailsLock) {
                    if (myUsedFields == null) {
                        this.OnFieldDetailsRequested(new());
                    }
                }
            }

            return myUsedFields;
        }

        private set => myUsedFields = value;
    }

    public NavTableRelationCollection TableRelations {
        get {
            if (myTableRelations == null) {
                lock (FieldDetailsLock) {
                    if (myTableRelations == null) {
                        this.OnFieldDetailsRequested(new());
                    }
                }
            }
            return myTableRelations;
        }

        private set => myTableRelations = value;
    }

    [DataMember]
    public bool IsExtensionField { get; set; }

    [DataMember]
    public string SourceAppId { get; set; }

    [DataMember]
    public string EnumTypeName { get; set; }

    [DataMember]
    public int EnumTypeId { get; set; }

    public NavFieldInfo() {
    }

    /// <summary>
    /// Every shorter constructor ends in the full one. Where no caption is given, the name is used
    /// as the caption, and the defaults are class Normal, length 0 and enabled.
    /// </summary>
    public NavFieldInfo(int number, string name, NavFieldType type) : this(number, name, name, type) {
    }

    public NavFieldInfo(int number, string name, NavFieldType type, int length)
        : this(number, name, name, type, NavFieldClass.Normal, length, true) {
    }

    /// <summary>
    /// These two overloads create a field with number 0, and the first also uses type Unknown.
    /// </summary>
    public NavFieldInfo(string name, NavFieldClass fieldClass) : this(0, name, NavFieldType.Unknown, fieldClass) {
    }

    public NavFieldInfo(string name, NavFieldType type, NavFieldClass fieldClass) : this(0, name, type, fieldClass) {
    }

    public NavFieldInfo(int number, string name, NavFieldType type, NavFieldClass fieldClass) : this(number, name, name, type, fieldClass) {
    }

    public NavFieldInfo(int number, string name, string caption, NavFieldType type) : this(number, name, caption, type, NavFieldClass.Normal) {
    }

    public NavFieldInfo(int number, string name, string caption, NavFieldType type, NavFieldClass fieldClass) : this(number, name, caption, type, fieldClass, 0, true) {
    }

    public NavFieldInfo(int number, string name, string caption, NavFieldType type, NavFieldClass fieldClass, int length, bool enabled) : base(name, caption, type.GetHashCode()) {
        myNumber = number;
        myType = type;
        myClass = fieldClass;
        myLength = length;
        myEnabled = enabled;

        // Dimension fields have no details to load, so they start empty and never raise the event.
        if (myClass == NavFieldClass.Dimension) {
            myCalcFormula = new();
            myCalcFormulaTable = string.Empty;
            myUsedFields = new();
            myTableRelations = new();
        }

        this.DropFormat = NavSchemaObjectDropFormat.Caption;
    }

    /// <summary>
    /// One call sets all four details, so a single event handler satisfies every getter. Calling it
    /// again replaces all four values.
    /// </summary>
    public void LoadDetails(NavFieldDetails fieldDetails) {
        if (fieldDetails == null) {
            throw new ArgumentNullException("fieldDetails");
        }

        // Nulls become empty values so the getters do not request details again.
        this.CalcFormula = fieldDetails.CalcFormula ?? new();
        this.UsedFields = fieldDetails.UsedFields ?? new();
        this.TableRelations = fieldDetails.TableRelations ?? new();
        this.CalcFormulaTable = fieldDetails.CalcFormulaTable ?? string.Empty;
    }

    /// <summary>
    /// Only the relations are replaced. The other three details stay as they were, so if they are
    /// still null their getters will still raise the details event.
    /// </summary>
    public void LoadFieldRelations(IEnumerable<NavTableRelation> fieldRelations) {
        TableRelations = new(fieldRelations);
    }

    /// <summary>
    /// Captions are tried first, then raw option names; an index found in neither comes back as its
    /// digits, e.g. 7 gives "7".
    /// </summary>
    public object GetOptionName(int index) {
        // Both option helpers work only on Option fields and throw for any other type.
        if (Type != NavFieldType.Option) {
            throw new InvalidOperationException("This operation is only valid for Option fields.");
        }

        // Option strings in JSON form hold enum values keyed by ordinal instead of a comma list.
        if (OptionString.IsValidJson(true)) {
            var enumValues = OptionStringCaption.GetEnumValues();
            if (enumValues.TryGetValue(index, out var value)) {
                return value;
            }
            
            enumValues = OptionString.GetEnumValues();
            if (enumValues.TryGetValue(index, out value)) {
                return value;
            }
            return index.ToString();
        }
        
        // In comma-list form an ordinal is a position in the list. A negative index or one past
        // the end, such as -1, fails both checks and comes back as "-1".
        string[] options = OptionStringCaption.GetFieldOptions();

        if (index >= 0 && index < options.Length) {
            return options[index];
        }

        options = OptionString.GetFieldOptions();

        if (index >= 0 && index < options.Length) {
            return options[index];
        }

        return index.ToString();
    }

    /// <summary>
    /// Works the reverse way from GetOptionName: captions are tried before raw names, the first
    /// equivalent entry wins, and -1 means no match.
    /// </summary>
    public int GetOptionIndex(string name) {
        if (Type != NavFieldType.Option) {
            throw new InvalidOperationException("This operation is only valid for Option fields.");
        }

        if (OptionString.IsValidJson(true)) {
            // In JSON form the enum key is returned, not the position. That key can differ from
            // the entry's place in the string.
            foreach (var entry in OptionStringCaption.GetEnumValues().Where(kvp => kvp.Value.IsOptionValueEquivalent(name))) {
                return entry.Key;
            }

            foreach (var entry in OptionString.GetEnumValues().Where(kvp => kvp.Value.IsOptionValueEquivalent(name))) {
                return entry.Key;
            }
            return -1;
        }
        
        var options = OptionStringCaption.GetFieldOptions();

        for (var i = 0; i < options.Length; i++) {
            if (options[i].IsOptionValueEquivalent(name)) {
                return i;
            }
        }

        options = OptionString.GetFieldOptions();

        for (var i = 0; i < options.Length; i++) {
            if (options[i].IsOptionValueEquivalent(name)) {
                return i;
            }
        }
        
        return -1;
    }

    /// <summary>
    /// Numeric input is read as an ordinal unless a name match exists and returnEnumIndex is set;
    /// with no flag, "3" always gives option 3's name.
    /// </summary>
    public object GetEnumOption(string value, bool? returnEnumIndex = null) {
        // The name lookup is done before the numeric test, because numeric text may also be an
        // option name. With returnEnumIndex true, "3" matching the name of option 5 gives 5; with
        // it false, the name of option 5 comes back; with no name match, option 3's name comes
        // back.
        var index = this.GetOptionIndex(value);

        var valueAsInt = 0;

        // Non-numeric text is a name. With the flag set, the raw index is returned, including -1
        // for an unknown name.
        if (!int.TryParse(value, out valueAsInt)) {
            if (returnEnumIndex != null && returnEnumIndex.Value) {
                return index;
            }

            // An unknown name gives index -1, which GetOptionName turns into "-1".
            return this.GetOptionName(index);
        }
        
        if (returnEnumIndex == null) {
            return this.GetOptionName(valueAsInt);
        }

        // Numeric text that equals an option name resolves to that named option and not to the
        // ordinal it spells.
        if (index != -1) {
            if (!returnEnumIndex.Value) {
                return this.GetOptionName(index);
            }

            return index;
        }

        return this.GetOptionName(valueAsInt);
        
    }

    protected virtual void OnFieldDetailsRequested(EventArgs e) {
        this.FieldDetailsRequested?.Invoke(this, e);
    }

    /// <summary>
    /// Same number and equivalent name; the hash uses only the number, keeping equal fields' hashes
    /// equal.
    /// </summary>
    public override bool Equals(object obj) {
        // Exact runtime types are compared, so an instance of a derived class never equals a plain
        // NavFieldInfo.
        if (obj == null || this.GetType() != obj.GetType()) {
            return false;
        }

        var other = (NavFieldInfo)obj;
        return this.Number == other.Number && this.Name.IsEquivalentTo(other.Name);
    }

    public override int GetHashCode() {
        // Two fields that are equal share a number, so they always share a hash. Fields with the
        // same number but different names only collide.
        return this.Number.GetHashCode();
    }

    public override string ToString() {
        // In NumberCaption form field 12 captioned Amount gives "12 Amount". NavFieldDictionary
        // resolves that text back to field 12 by its leading number.
        switch (this.DropFormat) {
            case NavSchemaObjectDropFormat.Number:
                return this.Number.ToString();
            case NavSchemaObjectDropFormat.Name:
                return this.Name;
            case NavSchemaObjectDropFormat.NumberCaption:
                return $"{this.Number} {this.Caption}";
            default:
                return this.Caption;
        }
    }

    /// <summary>
    /// Orders by caption, then name, then number; the number difference cannot overflow for the
    /// usual positive field numbers.
    /// </summary>
    public int CompareTo(NavFieldInfo other) {
        int result = string.Compare(this.Caption, other.Caption, StringComparison.CurrentCulture);

        if (result == 0) {
            result = string.Compare(this.Name, other.Name, StringComparison.CurrentCulture);
        }

        if (result == 0) {
            result = this.Number - other.Number;
        }

        return result;
    }

    public override int CompareTo(FieldInfo other) {
        // Comparing against a FieldInfo that is not a NavFieldInfo uses the base ordering instead.
        if (other is NavFieldInfo field) {
            return this.CompareTo(field);
        }

        return base.CompareTo(other);
    }
}
