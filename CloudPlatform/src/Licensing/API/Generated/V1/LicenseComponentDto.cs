/*
 * Holds one licensed component as a protocol buffer message: an integer id, a license level enum
 * and four strings. Values get in through the setters, the copy constructor, MergeFrom from
 * another instance, or parsing through Parser, where InternalMergeFrom reads wire tags.
 * InternalWriteTo writes the same tags back out, and CalculateSize returns the byte count those
 * writes produce. A field holding its default (zero or empty string) is skipped when writing,
 * sizing, hashing and merging, so a default value can't be told apart from an absent field. Tags
 * the type does not recognise are kept in _unknownFields and written out again.
 */
#pragma warning disable 1591, 0612, 3021
#region Designer generated code

using pb = global::Google.Protobuf;
using pbc = global::Google.Protobuf.Collections;
using pbr = global::Google.Protobuf.Reflection;
using scg = global::System.Collections.Generic;
namespace CloudPlatform.Licensing.API.Generated.V1 {

#region Messages
[global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
[global::System.Runtime.CompilerServices.CompilerGeneratedAttribute()]
[global::System.CodeDom.Compiler.GeneratedCodeAttribute("protoc", null)]
public sealed class LicenseComponentDto : pb::IMessage<LicenseComponentDto>, pb::IBufferMessage {
  /// <summary>
  /// Stays null until a parse meets an unrecognised tag or a merge brings some in. Hashing, writing
  /// and sizing check it for null before use, and Equals compares it through the static
  /// object.Equals.
  /// </summary>
  private pb::UnknownFieldSet _unknownFields;
  
  [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
  [global::System.CodeDom.Compiler.GeneratedCodeAttribute("protoc", null)] public static pb::MessageParser<LicenseComponentDto> Parser { get { return _parser; } }
  
  [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
  [global::System.CodeDom.Compiler.GeneratedCodeAttribute("protoc", null)] public static pbr::MessageDescriptor Descriptor {
    // Index 0 must match this message's position in the message list of the LicenseReflection
    // descriptor.
    get { return global::CloudPlatform.Licensing.API.Generated.V1.LicenseReflection.Descriptor.MessageTypes[0]; }
  }
  
  [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
  [global::System.CodeDom.Compiler.GeneratedCodeAttribute("protoc", null)] pbr::MessageDescriptor pb::IMessage.Descriptor {
    get { return Descriptor; }
  }
  
  [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
  [global::System.CodeDom.Compiler.GeneratedCodeAttribute("protoc", null)]
  public LicenseComponentDto() {
  }
  
  [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
  [global::System.CodeDom.Compiler.GeneratedCodeAttribute("protoc", null)]
  public LicenseComponentDto(LicenseComponentDto other) : this() {
    // Only the unknown-field set goes through a Clone call. The other fields are ints, an enum and
    // immutable strings, so plain assignment is enough for the copy to stand on its own.
    componentId_ = other.componentId_;
    componentName_ = other.componentName_;
    productName_ = other.productName_;
    licenseLevel_ = other.licenseLevel_;
    licenseDescription_ = other.licenseDescription_;
    productKey_ = other.productKey_;
    _unknownFields = pb::UnknownFieldSet.Clone(other._unknownFields);
  }

  [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
  [global::System.CodeDom.Compiler.GeneratedCodeAttribute("protoc", null)]
  public LicenseComponentDto Clone() {
    // Delegates to the copy constructor, so both ways of copying give the same result.
    return new LicenseComponentDto(this);
  }

  /// <summary>Field number for the "component_id" field.</summary>
  public const int ComponentIdFieldNumber = 1;
  /// <summary>
  /// Zero is the default and is never written to the wire.
  /// </summary>
  private int componentId_;
  [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
  [global::System.CodeDom.Compiler.GeneratedCodeAttribute("protoc", null)]
  public int ComponentId {
    get { return componentId_; }
    set {
      componentId_ = value;
    }
  }

  /// <summary>Field number for the "component_name" field.</summary>
  public const int ComponentNameFieldNumber = 2;
  private string componentName_ = "";
  [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
  [global::System.CodeDom.Compiler.GeneratedCodeAttribute("protoc", null)]
  public string ComponentName {
    get { return componentName_; }
    set {
      // CheckNotNull throws on null, so these strings are never null. This lets the Length checks
      // elsewhere run without null guards.
      componentName_ = pb::ProtoPreconditions.CheckNotNull(value, "value");
    }
  }

  /// <summary>Field number for the "product_name" field.</summary>
  public const int ProductNameFieldNumber = 3;
  private string productName_ = "";
  [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
  [global::System.CodeDom.Compiler.GeneratedCodeAttribute("protoc", null)]
  public string ProductName {
    get { return productName_; }
    set {
      productName_ = pb::ProtoPreconditions.CheckNotNull(value, "value");
    }
  }

  /// <summary>Field number for the "license_level" field.</summary>
  public const int LicenseLevelFieldNumber = 4;
  /// <summary>
  /// The enum starts at 0. Like the other fields, a zero value is left out of output, hash and
  /// merge.
  /// </summary>
  private global::CloudPlatform.Licensing.API.Generated.V1.LicenseLevelsDto licenseLevel_ = 0;
  [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
  [global::System.CodeDom.Compiler.GeneratedCodeAttribute("protoc", null)]
  public global::CloudPlatform.Licensing.API.Generated.V1.LicenseLevelsDto LicenseLevel {
    get { return licenseLevel_; }
    set {
      licenseLevel_ = value;
    }
  }

  /// <summary>Field number for the "license_description" field.</summary>
  public const int LicenseDescriptionFieldNumber = 5;
  private string licenseDescription_ = "";
  [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
  [global::System.CodeDom.Compiler.GeneratedCodeAttribute("protoc", null)]
  public string LicenseDescription {
    get { return licenseDescription_; }
    set {
      licenseDescription_ = pb::ProtoPreconditions.CheckNotNull(value, "value");
    }
  }

  /// <summary>Field number for the "product_key" field.</summary>
  public const int ProductKeyFieldNumber = 6;
  private string productKey_ = "";
  [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
  [global::System.CodeDom.Compiler.GeneratedCodeAttribute("protoc", null)]
  public string ProductKey {
    get { return productKey_; }
    set {
      productKey_ = pb::ProtoPreconditions.CheckNotNull(value, "value");
    }
  }

  [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
  [global::System.CodeDom.Compiler.GeneratedCodeAttribute("protoc", null)]
  public override bool Equals(object other) {
    // The `as` cast gives null for any other type, and the typed overload then returns false.
    return Equals(other as LicenseComponentDto);
  }
  
  [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
  [global::System.CodeDom.Compiler.GeneratedCodeAttribute("protoc", null)]
  public bool Equals(LicenseComponentDto other) {
    if (ReferenceEquals(other, null)) {
      return false;
    }
    if (ReferenceEquals(other, this)) {
      return true;
    }
    // Fields are compared one by one. The strings use ==, which compares content, not references.
    if (ComponentId != other.ComponentId) return false;
    if (ComponentName != other.ComponentName) return false;
    if (ProductName != other.ProductName) return false;
    if (LicenseLevel != other.LicenseLevel) return false;
    if (LicenseDescription != other.LicenseDescription) return false;
    if (ProductKey != other.ProductKey) return false;
    // Unknown fields count toward equality, so two messages with the same known fields but
    // different unrecognised data are unequal.
    return Equals(_unknownFields, other._unknownFields);
  }
  
  [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
  [global::System.CodeDom.Compiler.GeneratedCodeAttribute("protoc", null)]
  public override int GetHashCode() {
    // XORs the hashes of non-default fields into a seed of 1. Default fields add nothing, so an
    // empty message hashes to 1.
    int hash = 1;
    if (ComponentId != 0) hash ^= ComponentId.GetHashCode();
    if (ComponentName.Length != 0) hash ^= ComponentName.GetHashCode();
    if (ProductName.Length != 0) hash ^= ProductName.GetHashCode();
    if (LicenseLevel != 0) hash ^= LicenseLevel.GetHashCode();
    if (LicenseDescription.Length != 0) hash ^= LicenseDescription.GetHashCode();
    if (ProductKey.Length != 0) hash ^= ProductKey.GetHashCode();
    if (_unknownFields != null) {
      hash ^= _unknownFields.GetHashCode();
    }
    return hash;
  }
  
  [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
  [global::System.CodeDom.Compiler.GeneratedCodeAttribute("protoc", null)]
  public override string ToString() {
    // Renders the message as JSON text for diagnostics.
    return pb::JsonFormatter.ToDiagnosticString(this);
  }
  
  [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
  [global::System.CodeDom.Compiler.GeneratedCodeAttribute("protoc", null)]
  public void WriteTo(pb::CodedOutputStream output) {
    // WriteRawMessage drives the write through InternalWriteTo below.
    output.WriteRawMessage(this);
  }
  
  [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
  [global::System.CodeDom.Compiler.GeneratedCodeAttribute("protoc", null)]
  void pb::IBufferMessage.InternalWriteTo(ref pb::WriteContext output) {
    // Each tag is the field number shifted left three bits, ORed with the wire type. For example,
    // ComponentId is field 1 as a varint (type 0), so its tag is 1<<3|0 = 8. ComponentName is
    // field 2, length-delimited (type 2), so its tag is 16|2 = 18.
    if (ComponentId != 0) {
      output.WriteRawTag(8);
      output.WriteInt32(ComponentId);
    }
    if (ComponentName.Length != 0) {
      output.WriteRawTag(18);
      output.WriteString(ComponentName);
    }
    if (ProductName.Length != 0) {
      output.WriteRawTag(26);
      output.WriteString(ProductName);
    }
    if (LicenseLevel != 0) {
      // The enum is written as a varint of its integer value, under tag 4<<3 = 32.
      output.WriteRawTag(32);
      output.WriteEnum((int) LicenseLevel);
    }
    if (LicenseDescription.Length != 0) {
      output.WriteRawTag(42);
      output.WriteString(LicenseDescription);
    }
    if (ProductKey.Length != 0) {
      output.WriteRawTag(50);
      output.WriteString(ProductKey);
    }
    // Unknown fields come last, after all known fields, in the bytes they were read with.
    if (_unknownFields != null) {
      _unknownFields.WriteTo(ref output);
    }
  }
  
  [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
  [global::System.CodeDom.Compiler.GeneratedCodeAttribute("protoc", null)]
  public int CalculateSize() {
    // Every present field adds one byte for its tag, since all tags here are below 128 and fit in
    // a single varint byte, plus the size of its value. For example, ComponentName "abc" adds 1 +
    // 1 length byte + 3 = 5.
    int size = 0;
    if (ComponentId != 0) {
      // A negative int32 is sign-extended in varint form and takes 10 bytes.
      size += 1 + pb::CodedOutputStream.ComputeInt32Size(ComponentId);
    }
    if (ComponentName.Length != 0) {
      size += 1 + pb::CodedOutputStream.ComputeStringSize(ComponentName);
    }
    if (ProductName.Length != 0) {
      size += 1 + pb::CodedOutputStream.ComputeStringSize(ProductName);
    }
    if (LicenseLevel != 0) {
      size += 1 + pb::CodedOutputStream.ComputeEnumSize((int) LicenseLevel);
    }
    if (LicenseDescription.Length != 0) {
      size += 1 + pb::CodedOutputStream.ComputeStringSize(LicenseDescription);
    }
    if (ProductKey.Length != 0) {
      size += 1 + pb::CodedOutputStream.ComputeStringSize(ProductKey);
    }
    if (_unknownFields != null) {
      size += _unknownFields.CalculateSize();
    }
    return size;
  }
  
  [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
  [global::System.CodeDom.Compiler.GeneratedCodeAttribute("protoc", null)]
  public void MergeFrom(LicenseComponentDto other) {
    // A null source leaves this message unchanged.
    if (other == null) {
      return;
    }
    // Only non-default values overwrite, so a merge can never reset a field to zero or empty. If
    // this message's ComponentId is 5 and other's is 0, it stays 5.
    if (other.ComponentId != 0) {
      ComponentId = other.ComponentId;
    }
    if (other.ComponentName.Length != 0) {
      ComponentName = other.ComponentName;
    }
    if (other.ProductName.Length != 0) {
      ProductName = other.ProductName;
    }
    if (other.LicenseLevel != 0) {
      LicenseLevel = other.LicenseLevel;
    }
    if (other.LicenseDescription.Length != 0) {
      LicenseDescription = other.LicenseDescription;
    }
    if (other.ProductKey.Length != 0) {
      ProductKey = other.ProductKey;
    }
    // Unrecognised data from both messages is combined rather than replaced.
    _unknownFields = pb::UnknownFieldSet.MergeFrom(_unknownFields, other._unknownFields);
  }
  
  [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
  [global::System.CodeDom.Compiler.GeneratedCodeAttribute("protoc", null)]
  public void MergeFrom(pb::CodedInputStream input) {
    // ReadRawMessage drives the parse through InternalMergeFrom below.
    input.ReadRawMessage(this);
  }
  
  [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
  [global::System.CodeDom.Compiler.GeneratedCodeAttribute("protoc", null)]
  void pb::IBufferMessage.InternalMergeFrom(ref pb::ParseContext input) {
    uint tag;
    // ReadTag returns 0 at the end of the input, which ends the loop.
    while ((tag = input.ReadTag()) != 0) {
      switch(tag) {
        default:
          // Any tag not listed below goes here, including a known field number sent with an
          // unexpected wire type. For example, field 1 sent length-delimited arrives as tag 10,
          // not 8, and is kept as unknown data.
          _unknownFields = pb::UnknownFieldSet.MergeFieldFrom(_unknownFields, ref input);
          break;
        case 8: {
          // A field that appears more than once ends with the last value read, because each case
          // assigns.
          ComponentId = input.ReadInt32();
          break;
        }
        case 18: {
          ComponentName = input.ReadString();
          break;
        }
        case 26: {
          ProductName = input.ReadString();
          break;
        }
        case 32: {
          // The integer is cast straight into the backing field. A C# enum cast accepts any int,
          // so values not named in LicenseLevelsDto are kept as they are.
          licenseLevel_ = (global::CloudPlatform.Licensing.API.Generated.V1.LicenseLevelsDto) input.ReadEnum();
          break;
        }
        case 42: {
          LicenseDescription = input.ReadString();
          break;
        }
        case 50: {
          ProductKey = input.ReadString();
          break;
        }
      }
    }
  }
  

  /// <summary>
  /// The factory makes a new empty instance for every parse, which the parser then fills through
  /// MergeFrom.
  /// </summary>
  private static readonly pb::MessageParser<LicenseComponentDto> _parser = new pb::MessageParser<LicenseComponentDto>(() => new LicenseComponentDto());
}

#endregion

}

#endregion Designer generated code
