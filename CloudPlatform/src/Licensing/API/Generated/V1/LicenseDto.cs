/*
 * Defines two protobuf message classes for licensing data. LicenseAssignmentDto is a flat record
 * of one license assignment: ids, names, two enum fields, two Timestamp fields and an optional
 * wrapped string. LicenseLineDto pairs a nested LicenseComponentDto with an integer quantity. In
 * each class, WriteTo and MergeFrom(CodedInputStream) hand off to InternalWriteTo and
 * InternalMergeFrom, and CalculateSize must report exactly the bytes InternalWriteTo emits. Fields
 * at their default (0, empty string, null message) are skipped in writing, sizing, hashing and
 * merging, and unrecognised tags are kept in _unknownFields so they survive a parse-and-write
 * round trip.
 */
using pb = global::Google.Protobuf;

namespace CloudPlatform.Licensing.API.Generated.V1 {

  /// <summary>
  /// License Assignment contract
  /// </summary>
  public sealed class LicenseAssignmentDto : pb::IMessage<LicenseAssignmentDto>
      , pb::IBufferMessage
  {
    /// <summary>
    /// Shared parser whose factory supplies a fresh empty instance for InternalMergeFrom to fill,
    /// so each parse starts from defaults rather than reusing a message.
    /// </summary>
    private static readonly pb::MessageParser<LicenseAssignmentDto> _parser = new pb::MessageParser<LicenseAssignmentDto>(() => new LicenseAssignmentDto());
    /// <summary>
    /// Holds fields read from the wire whose tags match no case in InternalMergeFrom; it stays null
    /// until the first such field arrives and is written back after the known fields.
    /// </summary>
    private pb::UnknownFieldSet _unknownFields;
    /// <summary>
    /// Codec for field 13 as a wrapped string. Tag 106 is field 13 times eight plus wire type 2
    /// (13*8+2), and the value travels as a nested StringValue message, which lets null (absent) be
    /// told apart from an empty string.
    /// </summary>
    private static readonly pb::FieldCodec<string> _single_productEnvironmentId_codec = pb::FieldCodec.ForClassWrapper<string>(106);

    /// <summary>
    /// License Id
    /// </summary>
    public const int LicenseIdFieldNumber = 1;
    /// <summary>
    /// Zero is the default and is never written, so after serialization an id of 0 reads the same
    /// as one that was never set.
    /// </summary>
    private int licenseId_;
    [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
    [global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
    public int LicenseId {
      get { return licenseId_; }
      set {
        licenseId_ = value;
      }
    }

    /// <summary>
    /// Product Id
    /// </summary>
    public const int ProductIdFieldNumber = 2;
    private int productId_;
    [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
    [global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
    public int ProductId {
      get { return productId_; }
      set {
        productId_ = value;
      }
    }

    /// <summary>
    /// Product Name
    /// </summary>
    public const int ProductNameFieldNumber = 3;
    /// <summary>
    /// Strings start empty rather than null, so the Length checks elsewhere never meet null; the
    /// setter keeps that rule by throwing ArgumentNullException on null.
    /// </summary>
    private string productName_ = "";
    [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
    [global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
    public string ProductName {
      get { return productName_; }
      set {
        productName_ = pb::ProtoPreconditions.CheckNotNull(value, "value");
      }
    }

    /// <summary>
    /// Component Id
    /// </summary>
    public const int ComponentIdFieldNumber = 4;
    private int componentId_;
    [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
    [global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
    public int ComponentId {
      get { return componentId_; }
      set {
        componentId_ = value;
      }
    }

    /// <summary>
    /// Component Name
    /// </summary>
    public const int ComponentNameFieldNumber = 5;
    private string componentName_ = "";
    [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
    [global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
    public string ComponentName {
      get { return componentName_; }
      set {
        componentName_ = pb::ProtoPreconditions.CheckNotNull(value, "value");
      }
    }

    /// <summary>
    /// License Plan
    /// </summary>
    public const int LicensePlanFieldNumber = 6;
    /// <summary>
    /// Enum-typed field carried on the wire as its numeric value; 0 counts as unset and is skipped.
    /// </summary>
    private LicensePlansDto licensePlan_;

    /// <summary>
    /// Expiry Date
    /// </summary>
    public const int ExpiryDateFieldNumber = 7;
    /// <summary>
    /// Nested message field where null means absent; only a non-null Timestamp is written, sized,
    /// hashed or merged.
    /// </summary>
    private global::Google.Protobuf.WellKnownTypes.Timestamp expiryDate_;
    [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
    [global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
    public LicensePlansDto LicensePlan {
      get { return licensePlan_; }
      set {
        licensePlan_ = value;
      }
    }

    /// <summary>
    /// Assigned Date
    /// </summary>
    public const int AssignedDateFieldNumber = 8;
    private global::Google.Protobuf.WellKnownTypes.Timestamp assignedDate_;
    [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
    [global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
    public global::Google.Protobuf.WellKnownTypes.Timestamp ExpiryDate {
      get { return expiryDate_; }
      set {
        expiryDate_ = value;
      }
    }

    /// <summary>
    /// Component License Description
    /// </summary>
    public const int ComponentLicenseDescriptionFieldNumber = 9;
    private string componentLicenseDescription_ = "";

    /// <summary>
    /// Component License Level
    /// </summary>
    public const int ComponentLicenseLevelFieldNumber = 10;
    private LicenseLevelsDto componentLicenseLevel_;
    [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
    [global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
    public global::Google.Protobuf.WellKnownTypes.Timestamp AssignedDate {
      get { return assignedDate_; }
      set {
        assignedDate_ = value;
      }
    }

    /// <summary>
    /// Product Key
    /// </summary>
    public const int ProductKeyFieldNumber = 11;
    private string productKey_ = "";
    [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
    [global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
    public string ComponentLicenseDescription {
      get { return componentLicenseDescription_; }
      set {
        componentLicenseDescription_ = pb::ProtoPreconditions.CheckNotNull(value, "value");
      }
    }

    /// <summary>
    /// Organization Id
    /// </summary>
    public const int OrganizationIdFieldNumber = 12;
    private int organizationId_;
    [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
    [global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
    public LicenseLevelsDto ComponentLicenseLevel {
      get { return componentLicenseLevel_; }
      set {
        componentLicenseLevel_ = value;
      }
    }

    /// <summary>
    /// Product Environment Id
    /// </summary>
    public const int ProductEnvironmentIdFieldNumber = 13;
    /// <summary>
    /// Unlike the other strings, this starts null and its setter accepts null, because null is how
    /// the wrapper codec marks the field as absent.
    /// </summary>
    private string productEnvironmentId_;
    [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
    [global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
    public string ProductKey {
      get { return productKey_; }
      set {
        productKey_ = pb::ProtoPreconditions.CheckNotNull(value, "value");
      }
    }

    [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
    [global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
    public int OrganizationId {
      get { return organizationId_; }
      set {
        organizationId_ = value;
      }
    }

    /// <summary>
    /// Setting null drops the field from output, while an empty string is still written, because
    /// InternalWriteTo tests for null, not length.
    /// </summary>
    [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
    [global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
    public string ProductEnvironmentId {
      get { return productEnvironmentId_; }
      set {
        productEnvironmentId_ = value;
      }
    }

    /// <summary>
    /// Entry point for decoding bytes, e.g. LicenseAssignmentDto.Parser.ParseFrom(bytes); each call
    /// builds a new instance through the factory above.
    /// </summary>
    [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
    [global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
    public static pb::MessageParser<LicenseAssignmentDto> Parser { get { return _parser; } }

    /// <summary>
    /// Looks up the schema descriptor by position: index 1 is the second message type in the
    /// LicenseReflection file descriptor.
    /// </summary>
    [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
    [global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
    public static pb::Reflection.MessageDescriptor Descriptor {
      get { return global::CloudPlatform.Licensing.API.Generated.V1.LicenseReflection.Descriptor.MessageTypes[1]; }
    }

    [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
    [global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
    pb::Reflection.MessageDescriptor pb::IMessage.Descriptor {
      get { return Descriptor; }
    }

    [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
    [global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
    public LicenseAssignmentDto() {
    }

    /// <summary>
    /// Copy constructor behind Clone. Ints, enums and strings are assigned directly, since strings
    /// are immutable and can be shared. Both Timestamps are cloned, so changing the copy's dates
    /// leaves the source's dates untouched.
    /// </summary>
    [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
    [global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
    public LicenseAssignmentDto(LicenseAssignmentDto other) : this() {
      licenseId_ = other.licenseId_;
      productId_ = other.productId_;
      productName_ = other.productName_;
      componentId_ = other.componentId_;
      componentName_ = other.componentName_;
      licensePlan_ = other.licensePlan_;
      expiryDate_ = other.expiryDate_ != null ? other.expiryDate_.Clone() : null;
      assignedDate_ = other.assignedDate_ != null ? other.assignedDate_.Clone() : null;
      componentLicenseDescription_ = other.componentLicenseDescription_;
      componentLicenseLevel_ = other.componentLicenseLevel_;
      productKey_ = other.productKey_;
      organizationId_ = other.organizationId_;
      // Goes through the property, whose setter does no null check, so a null source value stays
      // null, meaning absent.
      ProductEnvironmentId = other.ProductEnvironmentId;
      // Unknown fields are cloned too, so the copy writes the same unrecognised bytes as the
      // source.
      _unknownFields = pb::UnknownFieldSet.Clone(other._unknownFields);
    }

    [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
    [global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
    public LicenseAssignmentDto Clone() {
      return new LicenseAssignmentDto(this);
    }

    [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
    [global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
    public override bool Equals(object other) {
      // Anything that is not a LicenseAssignmentDto, including null, becomes null through the as
      // cast and so compares unequal.
      return Equals(other as LicenseAssignmentDto);
    }

    /// <summary>
    /// Field-by-field value equality. Strings compare by content, ints and enums by value, and the
    /// Timestamps through object.Equals, which counts two nulls as equal and otherwise calls
    /// Timestamp's own Equals. Unknown fields must also match, so messages that differ only in
    /// unrecognised data are unequal.
    /// </summary>
    [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
    [global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
    public bool Equals(LicenseAssignmentDto other) {
      if (ReferenceEquals(other, null)) {
        return false;
      }
      if (ReferenceEquals(other, this)) {
        return true;
      }
      if (LicenseId != other.LicenseId) return false;
      if (ProductId != other.ProductId) return false;
      if (ProductName != other.ProductName) return false;
      if (ComponentId != other.ComponentId) return false;
      if (ComponentName != other.ComponentName) return false;
      if (LicensePlan != other.LicensePlan) return false;
      if (!object.Equals(ExpiryDate, other.ExpiryDate)) return false;
      if (!object.Equals(AssignedDate, other.AssignedDate)) return false;
      if (ComponentLicenseDescription != other.ComponentLicenseDescription) return false;
      if (ComponentLicenseLevel != other.ComponentLicenseLevel) return false;
      if (ProductKey != other.ProductKey) return false;
      if (OrganizationId != other.OrganizationId) return false;
      if (ProductEnvironmentId != other.ProductEnvironmentId) return false;
      return object.Equals(_unknownFields, other._unknownFields);
    }

    /// <summary>
    /// XORs the hash of each non-default field into a seed of 1, so a message with every field at
    /// its default and no unknown fields hashes to 1. Equal messages share the same non-default
    /// fields and so produce the same hash.
    /// </summary>
    [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
    [global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
    public override int GetHashCode() {
      int hash = 1;
      if (LicenseId != 0) hash ^= LicenseId.GetHashCode();
      if (ProductId != 0) hash ^= ProductId.GetHashCode();
      if (ProductName.Length != 0) hash ^= ProductName.GetHashCode();
      if (ComponentId != 0) hash ^= ComponentId.GetHashCode();
      if (ComponentName.Length != 0) hash ^= ComponentName.GetHashCode();
      if (LicensePlan != 0) hash ^= LicensePlan.GetHashCode();
      if (expiryDate_ != null) hash ^= ExpiryDate.GetHashCode();
      if (assignedDate_ != null) hash ^= AssignedDate.GetHashCode();
      if (ComponentLicenseDescription.Length != 0) hash ^= ComponentLicenseDescription.GetHashCode();
      if (ComponentLicenseLevel != 0) hash ^= ComponentLicenseLevel.GetHashCode();
      if (ProductKey.Length != 0) hash ^= ProductKey.GetHashCode();
      if (OrganizationId != 0) hash ^= OrganizationId.GetHashCode();
      if (productEnvironmentId_ != null) hash ^= ProductEnvironmentId.GetHashCode();
      if (_unknownFields != null) {
        hash ^= _unknownFields.GetHashCode();
      }
      return hash;
    }

    [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
    [global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
    public override string ToString() {
      // Gives a JSON-style rendering for logging and debugging, not the wire format.
      return pb::JsonFormatter.ToDiagnosticString(this);
    }

    [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
    [global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
    public void WriteTo(pb::CodedOutputStream output) {
      // WriteRawMessage calls InternalWriteTo below with a WriteContext over the stream.
      output.WriteRawMessage(this);
    }

    /// <summary>
    /// Writes fields in field-number order, each as a one-byte tag followed by its value. A tag is
    /// the field number times eight plus the wire type: 8 is field 1 as a varint (1*8+0), 26 is
    /// field 3 length-delimited (3*8+2), 58 is field 7 as a nested message (7*8+2). Each condition
    /// must mirror CalculateSize, or the length prefix computed for an enclosing message would be
    /// wrong.
    /// </summary>
    [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
    [global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
    void pb::IBufferMessage.InternalWriteTo(ref pb::WriteContext output) {
      if (LicenseId != 0) {
        output.WriteRawTag(8);
        output.WriteInt32(LicenseId);
      }
      if (ProductId != 0) {
        output.WriteRawTag(16);
        output.WriteInt32(ProductId);
      }
      if (ProductName.Length != 0) {
        output.WriteRawTag(26);
        output.WriteString(ProductName);
      }
      if (ComponentId != 0) {
        output.WriteRawTag(32);
        output.WriteInt32(ComponentId);
      }
      if (ComponentName.Length != 0) {
        output.WriteRawTag(42);
        output.WriteString(ComponentName);
      }
      if (LicensePlan != 0) {
        output.WriteRawTag(48);
        // The enum is written as its underlying int, so numbers outside the named members still
        // round-trip.
        output.WriteEnum((int) LicensePlan);
      }
      if (expiryDate_ != null) {
        output.WriteRawTag(58);
        output.WriteMessage(ExpiryDate);
      }
      if (assignedDate_ != null) {
        output.WriteRawTag(66);
        output.WriteMessage(AssignedDate);
      }
      if (ComponentLicenseDescription.Length != 0) {
        output.WriteRawTag(74);
        output.WriteString(ComponentLicenseDescription);
      }
      if (ComponentLicenseLevel != 0) {
        output.WriteRawTag(80);
        output.WriteEnum((int) ComponentLicenseLevel);
      }
      if (ProductKey.Length != 0) {
        output.WriteRawTag(90);
        output.WriteString(ProductKey);
      }
      if (OrganizationId != 0) {
        output.WriteRawTag(96);
        output.WriteInt32(OrganizationId);
      }
      if (productEnvironmentId_ != null) {
        // The codec writes its own tag 106 and the wrapper message, so no WriteRawTag comes before
        // it.
        _single_productEnvironmentId_codec.WriteTagAndValue(ref output, ProductEnvironmentId);
      }
      if (_unknownFields != null) {
        _unknownFields.WriteTo(ref output);
      }
    }

    /// <summary>
    /// Sums the bytes InternalWriteTo will produce. The leading 1 in each term is the tag, which
    /// fits in one varint byte because every tag here is below 128. Example: LicenseId = 300 costs
    /// 1 + 2 = 3 bytes, since 300 needs two varint bytes. A negative int32 such as -1 is
    /// sign-extended to ten varint bytes, costing 11.
    /// </summary>
    [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
    [global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
    public int CalculateSize() {
      int size = 0;
      if (LicenseId != 0) {
        size += 1 + pb::CodedOutputStream.ComputeInt32Size(LicenseId);
      }
      if (ProductId != 0) {
        size += 1 + pb::CodedOutputStream.ComputeInt32Size(ProductId);
      }
      if (ProductName.Length != 0) {
        size += 1 + pb::CodedOutputStream.ComputeStringSize(ProductName);
      }
      if (ComponentId != 0) {
        size += 1 + pb::CodedOutputStream.ComputeInt32Size(ComponentId);
      }
      if (ComponentName.Length != 0) {
        size += 1 + pb::CodedOutputStream.ComputeStringSize(ComponentName);
      }
      if (LicensePlan != 0) {
        size += 1 + pb::CodedOutputStream.ComputeEnumSize((int) LicensePlan);
      }
      if (expiryDate_ != null) {
        size += 1 + pb::CodedOutputStream.ComputeMessageSize(ExpiryDate);
      }
      if (assignedDate_ != null) {
        size += 1 + pb::CodedOutputStream.ComputeMessageSize(AssignedDate);
      }
      if (ComponentLicenseDescription.Length != 0) {
        size += 1 + pb::CodedOutputStream.ComputeStringSize(ComponentLicenseDescription);
      }
      if (ComponentLicenseLevel != 0) {
        size += 1 + pb::CodedOutputStream.ComputeEnumSize((int) ComponentLicenseLevel);
      }
      if (ProductKey.Length != 0) {
        size += 1 + pb::CodedOutputStream.ComputeStringSize(ProductKey);
      }
      if (OrganizationId != 0) {
        size += 1 + pb::CodedOutputStream.ComputeInt32Size(OrganizationId);
      }
      if (productEnvironmentId_ != null) {
        // No separate 1 is added, because CalculateSizeWithTag already counts tag 106 plus the
        // length-prefixed wrapper.
        size += _single_productEnvironmentId_codec.CalculateSizeWithTag(ProductEnvironmentId);
      }
      if (_unknownFields != null) {
        size += _unknownFields.CalculateSize();
      }
      return size;
    }

    /// <summary>
    /// Overlays another instance onto this one. Scalars, enums and strings are copied only when the
    /// source holds a non-default value, so a 0 or empty string in other never clears a value here.
    /// Each Timestamp is created if absent and then merged field-wise rather than replaced. A null
    /// other does nothing.
    /// </summary>
    [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
    [global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
    public void MergeFrom(LicenseAssignmentDto other) {
      if (other == null) {
        return;
      }
      if (other.LicenseId != 0) {
        LicenseId = other.LicenseId;
      }
      if (other.ProductId != 0) {
        ProductId = other.ProductId;
      }
      if (other.ProductName.Length != 0) {
        ProductName = other.ProductName;
      }
      if (other.ComponentId != 0) {
        ComponentId = other.ComponentId;
      }
      if (other.ComponentName.Length != 0) {
        ComponentName = other.ComponentName;
      }
      if (other.LicensePlan != 0) {
        LicensePlan = other.LicensePlan;
      }
      if (other.expiryDate_ != null) {
        if (expiryDate_ == null) {
          ExpiryDate = new global::Google.Protobuf.WellKnownTypes.Timestamp();
        }
        ExpiryDate.MergeFrom(other.ExpiryDate);
      }
      if (other.assignedDate_ != null) {
        if (assignedDate_ == null) {
          AssignedDate = new global::Google.Protobuf.WellKnownTypes.Timestamp();
        }
        AssignedDate.MergeFrom(other.AssignedDate);
      }
      if (other.ComponentLicenseDescription.Length != 0) {
        ComponentLicenseDescription = other.ComponentLicenseDescription;
      }
      if (other.ComponentLicenseLevel != 0) {
        ComponentLicenseLevel = other.ComponentLicenseLevel;
      }
      if (other.ProductKey.Length != 0) {
        ProductKey = other.ProductKey;
      }
      if (other.OrganizationId != 0) {
        OrganizationId = other.OrganizationId;
      }
      // A non-null source replaces the wrapped string only when this value is null or the source
      // is non-empty. For example, this = "abc" and other = "" leaves "abc", while this = null and
      // other = "" sets "".
      if (other.productEnvironmentId_ != null) {
        if (productEnvironmentId_ == null || other.ProductEnvironmentId != "") {
          ProductEnvironmentId = other.ProductEnvironmentId;
        }
      }
      // Unknown fields from both messages are combined into this message's set.
      _unknownFields = pb::UnknownFieldSet.MergeFrom(_unknownFields, other._unknownFields);
    }

    [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
    [global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
    public void MergeFrom(pb::CodedInputStream input) {
      // Hands off to InternalMergeFrom through a ParseContext. Existing values are overwritten or
      // merged, not reset, so parsing into a used instance mixes old and new data.
      input.ReadRawMessage(this);
    }

    /// <summary>
    /// Reads tag after tag until ReadTag returns 0 at the end of input. A repeated scalar tag
    /// overwrites, so the last occurrence wins, while repeated Timestamp tags merge into the same
    /// instance. Any other tag, including a known field number with an unexpected wire type, falls
    /// to default and is kept in _unknownFields.
    /// </summary>
    [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
    [global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
    void pb::IBufferMessage.InternalMergeFrom(ref pb::ParseContext input) {
      uint tag;
      while ((tag = input.ReadTag()) != 0) {
      switch(tag) {
          default:
            _unknownFields = pb::UnknownFieldSet.MergeFieldFrom(_unknownFields, ref input);
            break;
          case 8: {
            LicenseId = input.ReadInt32();
            break;
          }
          case 16: {
            ProductId = input.ReadInt32();
            break;
          }
          case 26: {
            ProductName = input.ReadString();
            break;
          }
          case 32: {
            ComponentId = input.ReadInt32();
            break;
          }
          case 42: {
            ComponentName = input.ReadString();
            break;
          }
          case 48: {
            // ReadEnum returns the raw int, and the cast keeps numbers that match no named member
            // rather than rejecting them.
            LicensePlan = (global::CloudPlatform.Licensing.API.Generated.V1.LicensePlansDto) input.ReadEnum();
            break;
          }
          case 58: {
            // The Timestamp is created only the first time the tag is seen, so a later occurrence
            // merges into it instead of replacing it.
            if (expiryDate_ == null) {
              ExpiryDate = new global::Google.Protobuf.WellKnownTypes.Timestamp();
            }
            input.ReadMessage(ExpiryDate);
            break;
          }
          case 66: {
            if (assignedDate_ == null) {
              AssignedDate = new global::Google.Protobuf.WellKnownTypes.Timestamp();
            }
            input.ReadMessage(AssignedDate);
            break;
          }
          case 74: {
            ComponentLicenseDescription = input.ReadString();
            break;
          }
          case 80: {
            ComponentLicenseLevel = (global::CloudPlatform.Licensing.API.Generated.V1.LicenseLevelsDto) input.ReadEnum();
            break;
          }
          case 90: {
            ProductKey = input.ReadString();
            break;
          }
          case 96: {
            OrganizationId = input.ReadInt32();
            break;
          }
          case 106: {
            // Read decodes the StringValue wrapper and returns its inner string; an empty wrapper
            // yields an empty string.
            string value = _single_productEnvironmentId_codec.Read(ref input);
            // Same rule as MergeFrom: an empty decoded value is stored only while the field is
            // still null and never overwrites a value already present.
            if (productEnvironmentId_ == null || value != "") {
              ProductEnvironmentId = value;
            }
            break;
          }
        }
      }
    }
  }

  /// <summary>
  /// Pairs a nested LicenseComponentDto with an integer quantity, using the same serialize, size,
  /// merge and equality pattern as LicenseAssignmentDto.
  /// </summary>
  public sealed class LicenseLineDto : pb::IMessage<LicenseLineDto>
      , pb::IBufferMessage
  {
    private static readonly pb::MessageParser<LicenseLineDto> _parser = new pb::MessageParser<LicenseLineDto>(() => new LicenseLineDto());
    private pb::UnknownFieldSet _unknownFields;

    /// <summary>
    /// License Component
    /// </summary>
    public const int LicenseComponentFieldNumber = 1;
    /// <summary>
    /// Null means no component. Only a non-null value is written, under tag 10 (field 1
    /// length-delimited, 1*8+2), and only then is it sized, hashed or merged.
    /// </summary>
    private global::CloudPlatform.Licensing.API.Generated.V1.LicenseComponentDto licenseComponent_;
    [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
    [global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
    public global::CloudPlatform.Licensing.API.Generated.V1.LicenseComponentDto LicenseComponent {
      get { return licenseComponent_; }
      set {
        licenseComponent_ = value;
      }
    }

    /// <summary>
    /// Component Quantity
    /// </summary>
    public const int LicenseQuantityFieldNumber = 2;
    /// <summary>
    /// Quantity defaults to 0, which is left off the wire, so after serialization an explicit zero
    /// quantity reads the same as an unset one.
    /// </summary>
    private int licenseQuantity_;

    [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
    [global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
    public static pb::MessageParser<LicenseLineDto> Parser { get { return _parser; } }

    /// <summary>
    /// Index 2 selects the third message type in the LicenseReflection file descriptor.
    /// </summary>
    [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
    [global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
    public static pb::Reflection.MessageDescriptor Descriptor {
      get { return global::CloudPlatform.Licensing.API.Generated.V1.LicenseReflection.Descriptor.MessageTypes[2]; }
    }

    [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
    [global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
    pb::Reflection.MessageDescriptor pb::IMessage.Descriptor {
      get { return Descriptor; }
    }

    [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
    [global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
    public LicenseLineDto() {
    }

    /// <summary>
    /// The component is copied through its own Clone rather than assigned by reference; the
    /// quantity and unknown fields follow the same pattern as in LicenseAssignmentDto.
    /// </summary>
    [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
    [global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
    public LicenseLineDto(LicenseLineDto other) : this() {
      licenseComponent_ = other.licenseComponent_ != null ? other.licenseComponent_.Clone() : null;
      licenseQuantity_ = other.licenseQuantity_;
      _unknownFields = pb::UnknownFieldSet.Clone(other._unknownFields);
    }

    [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
    [global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
    public LicenseLineDto Clone() {
      return new LicenseLineDto(this);
    }
    [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
    [global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
    public int LicenseQuantity {
      get { return licenseQuantity_; }
      set {
        licenseQuantity_ = value;
      }
    }

    [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
    [global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
    public override bool Equals(object other) {
      return Equals(other as LicenseLineDto);
    }

    [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
    [global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
    public bool Equals(LicenseLineDto other) {
      if (ReferenceEquals(other, null)) {
        return false;
      }
      if (ReferenceEquals(other, this)) {
        return true;
      }
      // object.Equals counts two null components as equal and otherwise defers to
      // LicenseComponentDto's Equals.
      if (!object.Equals(LicenseComponent, other.LicenseComponent)) return false;
      if (LicenseQuantity != other.LicenseQuantity) return false;
      return object.Equals(_unknownFields, other._unknownFields);
    }

    /// <summary>
    /// Seeded with 1 and XORed with each non-default part; for example, a line with no component,
    /// quantity 0 and no unknown fields hashes to 1.
    /// </summary>
    [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
    [global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
    public override int GetHashCode() {
      int hash = 1;
      if (licenseComponent_ != null) hash ^= LicenseComponent.GetHashCode();
      if (LicenseQuantity != 0) hash ^= LicenseQuantity.GetHashCode();
      if (_unknownFields != null) {
        hash ^= _unknownFields.GetHashCode();
      }
      return hash;
    }

    [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
    [global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
    public override string ToString() {
      return pb::JsonFormatter.ToDiagnosticString(this);
    }

    [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
    [global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
    public void WriteTo(pb::CodedOutputStream output) {
      output.WriteRawMessage(this);
    }

    /// <summary>
    /// Writes field 1 as a length-prefixed nested message, then field 2 (tag 16 = 2*8+0) as a
    /// varint, then any unknown fields; each condition matches one in CalculateSize.
    /// </summary>
    [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
    [global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
    void pb::IBufferMessage.InternalWriteTo(ref pb::WriteContext output) {
      if (licenseComponent_ != null) {
        output.WriteRawTag(10);
        output.WriteMessage(LicenseComponent);
      }
      if (LicenseQuantity != 0) {
        output.WriteRawTag(16);
        output.WriteInt32(LicenseQuantity);
      }
      if (_unknownFields != null) {
        _unknownFields.WriteTo(ref output);
      }
    }

    [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
    [global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
    public int CalculateSize() {
      int size = 0;
      if (licenseComponent_ != null) {
        // ComputeMessageSize counts the nested message's length prefix along with its body, so
        // only the one tag byte is added.
        size += 1 + pb::CodedOutputStream.ComputeMessageSize(LicenseComponent);
      }
      if (LicenseQuantity != 0) {
        size += 1 + pb::CodedOutputStream.ComputeInt32Size(LicenseQuantity);
      }
      if (_unknownFields != null) {
        size += _unknownFields.CalculateSize();
      }
      return size;
    }

    /// <summary>
    /// Merges rather than replaces the component: a missing one is created empty and then filled
    /// through LicenseComponentDto.MergeFrom. A zero quantity in other leaves this quantity
    /// unchanged, and a null other does nothing.
    /// </summary>
    [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
    [global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
    public void MergeFrom(LicenseLineDto other) {
      if (other == null) {
        return;
      }
      if (other.licenseComponent_ != null) {
        if (licenseComponent_ == null) {
          LicenseComponent = new global::CloudPlatform.Licensing.API.Generated.V1.LicenseComponentDto();
        }
        LicenseComponent.MergeFrom(other.LicenseComponent);
      }
      if (other.LicenseQuantity != 0) {
        LicenseQuantity = other.LicenseQuantity;
      }
      _unknownFields = pb::UnknownFieldSet.MergeFrom(_unknownFields, other._unknownFields);
    }

    [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
    [global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
    public void MergeFrom(pb::CodedInputStream input) {
      input.ReadRawMessage(this);
    }

    /// <summary>
    /// Tag 10 merges into the existing component when one is present, so several occurrences
    /// combine into one component. Tag 16 overwrites the quantity, and every other tag goes to
    /// _unknownFields.
    /// </summary>
    [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
    [global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
    void pb::IBufferMessage.InternalMergeFrom(ref pb::ParseContext input) {
      uint tag;
      while ((tag = input.ReadTag()) != 0) {
      switch(tag) {
          default:
            _unknownFields = pb::UnknownFieldSet.MergeFieldFrom(_unknownFields, ref input);
            break;
          case 10: {
            if (licenseComponent_ == null) {
              LicenseComponent = new global::CloudPlatform.Licensing.API.Generated.V1.LicenseComponentDto();
            }
            input.ReadMessage(LicenseComponent);
            break;
          }
          case 16: {
            LicenseQuantity = input.ReadInt32();
            break;
          }
        }
      }
    }

  }

}
