/*
 * Defines two protobuf messages: a database command made of command text, an ordered list of
 * parameters and an optional timeout, and a parameter that carries type, direction, flags, a name,
 * precision and scale as bytes, a size, source-column details and a nested value. Writing goes
 * through WriteTo into InternalWriteTo, and CalculateSize must report exactly the bytes that
 * InternalWriteTo emits. Reading goes through Parser or MergeFrom into InternalMergeFrom, which
 * folds each tagged field into the instance and keeps unrecognised fields for round-tripping.
 * Several fields use wrapper codecs, so a null reference means absent and an empty value still
 * counts as present.
 */
#pragma warning disable 1591, 0612, 3021
#region Designer generated code

using pb = global::Google.Protobuf;
using pbc = global::Google.Protobuf.Collections;
using pbr = global::Google.Protobuf.Reflection;
using scg = global::System.Collections.Generic;
namespace SelviZa.Stelvio.Reporting.Common.Grpc {

  #region Messages
  /// <summary>
  /// defines a DB parameter
  /// similar to https://msdn.microsoft.com/en-us/library/system.data.common.dbparameter
  /// </summary>
  public sealed class DbParameterMessage : pb::IMessage<DbParameterMessage>
      , pb::IBufferMessage
  {
    /// <summary>
    /// The shared parser's factory starts every parse from an empty DbParameterMessage. Fields
    /// missing from the input stay at their defaults: zero enums, false flags, zero Size and null
    /// wrappers and Value.
    /// </summary>
    private static readonly pb::MessageParser<DbParameterMessage> _parser = new pb::MessageParser<DbParameterMessage>(() => new DbParameterMessage());
    /// <summary>
    /// Holds fields whose tags this type does not recognise, so they are written back, counted by
    /// CalculateSize and included in Equals and GetHashCode. It stays null until the first unknown
    /// field is read or merged in.
    /// </summary>
    private pb::UnknownFieldSet _unknownFields;
    [global::System.Diagnostics.DebuggerNonUserCodeAttribute, global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
    public static pb::MessageParser<DbParameterMessage> Parser { get { return _parser; } }

    [global::System.Diagnostics.DebuggerNonUserCodeAttribute, global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
    public static pbr::MessageDescriptor Descriptor {
      // Index 1 picks the second message type in the DataAccessReflection file descriptor, so it
      // must keep matching the declaration order there.
      get { return global::SelviZa.Stelvio.Reporting.Common.Grpc.DataAccessReflection.Descriptor.MessageTypes[1]; }
    }

    [global::System.Diagnostics.DebuggerNonUserCodeAttribute, global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
    pbr::MessageDescriptor pb::IMessage.Descriptor {
      get { return Descriptor; }
    }

    [global::System.Diagnostics.DebuggerNonUserCodeAttribute, global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
    public DbParameterMessage() {
    }

    /// <summary>
    /// Enums, flags, Size, strings and ByteStrings are assigned as they are, which is enough
    /// because strings and ByteString are immutable. Only the nested Value message is cloned, so
    /// editing the copy's Value leaves the original's alone.
    /// </summary>
    [global::System.Diagnostics.DebuggerNonUserCodeAttribute, global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
    public DbParameterMessage(DbParameterMessage other) : this() {
      dbType_ = other.dbType_;
      direction_ = other.direction_;
      isNullable_ = other.isNullable_;
      ParameterName = other.ParameterName;
      Precision = other.Precision;
      Scale = other.Scale;
      size_ = other.size_;
      SourceColumn = other.SourceColumn;
      sourceColumnNullMapping_ = other.sourceColumnNullMapping_;
      sourceVersion_ = other.sourceVersion_;
      // A parameter without a value holds a null reference here, and calling Clone on null would
      // throw, hence the check.
      value_ = other.value_ != null ? other.value_.Clone() : null;
      _unknownFields = pb::UnknownFieldSet.Clone(other._unknownFields);
    }

    [global::System.Diagnostics.DebuggerNonUserCodeAttribute, global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
    public DbParameterMessage Clone() {
      return new DbParameterMessage(this);
    }

    /// <summary>Field number for the "DbType" field.</summary>
    public const int DbTypeFieldNumber = 1;
    /// <summary>
    /// Zero is the enum default and means "unset": it is not written, and MergeFrom does not copy
    /// it over a value already set.
    /// </summary>
    private global::SelviZa.Stelvio.Reporting.Common.Grpc.DbTypeEnum dbType_;
    [global::System.Diagnostics.DebuggerNonUserCodeAttribute, global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
    public global::SelviZa.Stelvio.Reporting.Common.Grpc.DbTypeEnum DbType {
      get { return dbType_; }
      set {
        dbType_ = value;
      }
    }

    /// <summary>Field number for the "Direction" field.</summary>
    public const int DirectionFieldNumber = 2;
    private global::SelviZa.Stelvio.Reporting.Common.Grpc.ParameterDirectionEnum direction_;
    [global::System.Diagnostics.DebuggerNonUserCodeAttribute, global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
    public global::SelviZa.Stelvio.Reporting.Common.Grpc.ParameterDirectionEnum Direction {
      get { return direction_; }
      set {
        direction_ = value;
      }
    }

    /// <summary>Field number for the "IsNullable" field.</summary>
    public const int IsNullableFieldNumber = 3;
    private bool isNullable_;
    [global::System.Diagnostics.DebuggerNonUserCodeAttribute, global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
    public bool IsNullable {
      get { return isNullable_; }
      set {
        isNullable_ = value;
      }
    }

    /// <summary>Field number for the "ParameterName" field.</summary>
    public const int ParameterNameFieldNumber = 4;
    /// <summary>
    /// Null means the wrapped field is absent, while an empty string is present but empty. The
    /// codec writes a wrapper whenever the reference is non-null, so both states survive a round
    /// trip.
    /// </summary>
    private string parameterName_;

    /// <summary>
    /// string
    /// </summary>
    [global::System.Diagnostics.DebuggerNonUserCodeAttribute, global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
    public string ParameterName {
      get { return parameterName_; }
      set {
        parameterName_ = value;
      }
    }

    /// <summary>Field number for the "Precision" field.</summary>
    public const int PrecisionFieldNumber = 5;
    /// <summary>
    /// Held as a bytes wrapper rather than a number, and null means absent. Equality compares byte
    /// contents.
    /// </summary>
    private pb::ByteString precision_;

    /// <summary>
    /// byte
    /// </summary>
    [global::System.Diagnostics.DebuggerNonUserCodeAttribute, global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
    public pb::ByteString Precision {
      get { return precision_; }
      set {
        precision_ = value;
      }
    }

    /// <summary>Field number for the "Scale" field.</summary>
    public const int ScaleFieldNumber = 6;
    /// <summary>
    /// Follows the same bytes-wrapper rules as Precision, with null meaning absent.
    /// </summary>
    private pb::ByteString scale_;

    /// <summary>
    /// byte
    /// </summary>
    [global::System.Diagnostics.DebuggerNonUserCodeAttribute, global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
    public pb::ByteString Scale {
      get { return scale_; }
      set {
        scale_ = value;
      }
    }

    /// <summary>Field number for the "Size" field.</summary>
    public const int SizeFieldNumber = 7;
    /// <summary>
    /// A plain int32, so 0 is never written and cannot be told apart from "unset" after a round
    /// trip, unlike the wrapper fields.
    /// </summary>
    private int size_;

    /// <summary>
    /// int
    /// </summary>
    [global::System.Diagnostics.DebuggerNonUserCodeAttribute, global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
    public int Size {
      get { return size_; }
      set {
        size_ = value;
      }
    }

    /// <summary>Field number for the "SourceColumn" field.</summary>
    public const int SourceColumnFieldNumber = 8;
    private string sourceColumn_;

    /// <summary>
    /// string
    /// </summary>
    [global::System.Diagnostics.DebuggerNonUserCodeAttribute, global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
    public string SourceColumn {
      get { return sourceColumn_; }
      set {
        sourceColumn_ = value;
      }
    }

    /// <summary>Field number for the "SourceColumnNullMapping" field.</summary>
    public const int SourceColumnNullMappingFieldNumber = 9;
    private bool sourceColumnNullMapping_;
    [global::System.Diagnostics.DebuggerNonUserCodeAttribute, global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
    public bool SourceColumnNullMapping {
      get { return sourceColumnNullMapping_; }
      set {
        sourceColumnNullMapping_ = value;
      }
    }

    /// <summary>Field number for the "SourceVersion" field.</summary>
    public const int SourceVersionFieldNumber = 10;
    private global::SelviZa.Stelvio.Reporting.Common.Grpc.DataRowVersionEnum sourceVersion_;
    [global::System.Diagnostics.DebuggerNonUserCodeAttribute, global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
    public global::SelviZa.Stelvio.Reporting.Common.Grpc.DataRowVersionEnum SourceVersion {
      get { return sourceVersion_; }
      set {
        sourceVersion_ = value;
      }
    }

    /// <summary>Field number for the "Value" field.</summary>
    public const int ValueFieldNumber = 11;
    /// <summary>
    /// The nested message is null when absent. Both MergeFrom paths merge into an existing instance
    /// instead of replacing it.
    /// </summary>
    private global::SelviZa.Stelvio.Reporting.Common.Grpc.ParameterValue value_;
    [global::System.Diagnostics.DebuggerNonUserCodeAttribute, global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
    public global::SelviZa.Stelvio.Reporting.Common.Grpc.ParameterValue Value {
      get { return value_; }
      set {
        value_ = value;
      }
    }

    [global::System.Diagnostics.DebuggerNonUserCodeAttribute, global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
    public override bool Equals(object other) {
      return Equals(other as DbParameterMessage);
    }

    [global::System.Diagnostics.DebuggerNonUserCodeAttribute, global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
    public bool Equals(DbParameterMessage other) {
      if (ReferenceEquals(other, null)) {
        return false;
      }
      if (ReferenceEquals(other, this)) {
        return true;
      }
      // Compares every field in declaration order, then the unknown fields. ByteString inequality
      // compares contents, and object.Equals handles null strings and defers to
      // ParameterValue.Equals for the nested message.
      if (DbType != other.DbType) return false;
      if (Direction != other.Direction) return false;
      if (IsNullable != other.IsNullable) return false;
      if (!object.Equals(ParameterName, other.ParameterName)) return false;
      if (Precision != other.Precision) return false;
      if (Scale != other.Scale) return false;
      if (Size != other.Size) return false;
      if (!object.Equals(SourceColumn, other.SourceColumn)) return false;
      if (SourceColumnNullMapping != other.SourceColumnNullMapping) return false;
      if (SourceVersion != other.SourceVersion) return false;
      if (!object.Equals(Value, other.Value)) return false;
      return Equals(_unknownFields, other._unknownFields);
    }

    [global::System.Diagnostics.DebuggerNonUserCodeAttribute, global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
    public override int GetHashCode() {
      // Starts at 1 and XORs in each field that is not at its default. Default fields add nothing,
      // which keeps the hash consistent with Equals.
      int hash = 1;
      if (DbType != 0) hash ^= DbType.GetHashCode();
      if (Direction != 0) hash ^= Direction.GetHashCode();
      if (IsNullable != false) hash ^= IsNullable.GetHashCode();
      if (parameterName_ != null) hash ^= ParameterName.GetHashCode();
      if (precision_ != null) hash ^= Precision.GetHashCode();
      if (scale_ != null) hash ^= Scale.GetHashCode();
      if (Size != 0) hash ^= Size.GetHashCode();
      if (sourceColumn_ != null) hash ^= SourceColumn.GetHashCode();
      if (SourceColumnNullMapping != false) hash ^= SourceColumnNullMapping.GetHashCode();
      if (SourceVersion != 0) hash ^= SourceVersion.GetHashCode();
      if (value_ != null) hash ^= Value.GetHashCode();
      if (_unknownFields != null) {
        hash ^= _unknownFields.GetHashCode();
      }
      return hash;
    }

    [global::System.Diagnostics.DebuggerNonUserCodeAttribute, global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
    public override string ToString() {
      // Renders the message as diagnostic JSON, which is meant for logging and debugging.
      return pb::JsonFormatter.ToDiagnosticString(this);
    }

    [global::System.Diagnostics.DebuggerNonUserCodeAttribute, global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
    public void WriteTo(pb::CodedOutputStream output) {
      // Passes control to WriteRawMessage, which calls InternalWriteTo below with a write context.
      output.WriteRawMessage(this);
    }
    [global::System.Diagnostics.DebuggerNonUserCodeAttribute, global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
    void pb::IBufferMessage.InternalWriteTo(ref pb::WriteContext output) {
      // Fields are written in ascending field number. Each raw tag is the field number shifted
      // left three bits, ORed with the wire type: for example DbType is 1<<3|0 = 8 and Value is
      // 11<<3|2 = 90.
      if (DbType != 0) {
        output.WriteRawTag(8);
        output.WriteEnum((int) DbType);
      }
      if (Direction != 0) {
        output.WriteRawTag(16);
        output.WriteEnum((int) Direction);
      }
      if (IsNullable != false) {
        output.WriteRawTag(24);
        output.WriteBool(IsNullable);
      }
      if (parameterName_ != null) {
        // The wrapper codec writes tag 34 (field 4, length-delimited) and a nested wrapper even
        // when the string is empty, because only null is skipped.
        _single_parameterName_codec.WriteTagAndValue(ref output, ParameterName);
      }
      if (precision_ != null) {
        _single_precision_codec.WriteTagAndValue(ref output, Precision);
      }
      if (scale_ != null) {
        _single_scale_codec.WriteTagAndValue(ref output, Scale);
      }
      if (Size != 0) {
        output.WriteRawTag(56);
        output.WriteInt32(Size);
      }
      if (sourceColumn_ != null) {
        _single_sourceColumn_codec.WriteTagAndValue(ref output, SourceColumn);
      }
      if (SourceColumnNullMapping != false) {
        output.WriteRawTag(72);
        output.WriteBool(SourceColumnNullMapping);
      }
      if (SourceVersion != 0) {
        output.WriteRawTag(80);
        output.WriteEnum((int) SourceVersion);
      }
      if (value_ != null) {
        output.WriteRawTag(90);
        output.WriteMessage(Value);
      }
      // Unknown fields go last, after all known fields.
      if (_unknownFields != null) {
        _unknownFields.WriteTo(ref output);
      }
    }

    [global::System.Diagnostics.DebuggerNonUserCodeAttribute, global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
    public int CalculateSize() {
      // Mirrors InternalWriteTo branch by branch. Changing a condition in one without the other
      // makes the reported size differ from the bytes actually written.
      int size = 0;
      if (DbType != 0) {
        // The leading 1 is the tag byte, because every field number here fits a one-byte tag. For
        // example, DbType 5 costs 1 + 1 = 2 bytes.
        size += 1 + pb::CodedOutputStream.ComputeEnumSize((int) DbType);
      }
      if (Direction != 0) {
        size += 1 + pb::CodedOutputStream.ComputeEnumSize((int) Direction);
      }
      if (IsNullable != false) {
        // One tag byte plus one byte for the encoded bool.
        size += 1 + 1;
      }
      if (parameterName_ != null) {
        size += _single_parameterName_codec.CalculateSizeWithTag(ParameterName);
      }
      if (precision_ != null) {
        size += _single_precision_codec.CalculateSizeWithTag(Precision);
      }
      if (scale_ != null) {
        size += _single_scale_codec.CalculateSizeWithTag(Scale);
      }
      if (Size != 0) {
        // Example: a Size of 300 needs a two-byte varint, so the total is 3 bytes. A negative Size
        // is encoded as a 10-byte varint, giving 11 bytes.
        size += 1 + pb::CodedOutputStream.ComputeInt32Size(Size);
      }
      if (sourceColumn_ != null) {
        size += _single_sourceColumn_codec.CalculateSizeWithTag(SourceColumn);
      }
      if (SourceColumnNullMapping != false) {
        size += 1 + 1;
      }
      if (SourceVersion != 0) {
        size += 1 + pb::CodedOutputStream.ComputeEnumSize((int) SourceVersion);
      }
      if (value_ != null) {
        // ComputeMessageSize already includes the nested message's length prefix, so only the tag
        // byte is added here.
        size += 1 + pb::CodedOutputStream.ComputeMessageSize(Value);
      }
      if (_unknownFields != null) {
        size += _unknownFields.CalculateSize();
      }
      return size;
    }

    [global::System.Diagnostics.DebuggerNonUserCodeAttribute, global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
    public void MergeFrom(DbParameterMessage other) {
      // Merging from null is a no-op.
      if (other == null) {
        return;
      }
      // A non-default scalar in other overwrites ours. A default in other cannot reset a value
      // that is already set here.
      if (other.DbType != 0) {
        DbType = other.DbType;
      }
      if (other.Direction != 0) {
        Direction = other.Direction;
      }
      if (other.IsNullable != false) {
        IsNullable = other.IsNullable;
      }
      if (other.parameterName_ != null) {
        // Takes other's value when ours is absent or other's is non-empty. An existing "abc"
        // merged with "" keeps "abc", while a null merged with "" becomes "".
        if (parameterName_ == null || other.ParameterName != "") {
          ParameterName = other.ParameterName;
        }
      }
      if (other.precision_ != null) {
        // Uses the same rule as ParameterName but with ByteString.Empty: existing bytes are kept
        // when other holds an empty byte string.
        if (precision_ == null || other.Precision != pb::ByteString.Empty) {
          Precision = other.Precision;
        }
      }
      if (other.scale_ != null) {
        if (scale_ == null || other.Scale != pb::ByteString.Empty) {
          Scale = other.Scale;
        }
      }
      if (other.Size != 0) {
        Size = other.Size;
      }
      if (other.sourceColumn_ != null) {
        if (sourceColumn_ == null || other.SourceColumn != "") {
          SourceColumn = other.SourceColumn;
        }
      }
      if (other.SourceColumnNullMapping != false) {
        SourceColumnNullMapping = other.SourceColumnNullMapping;
      }
      if (other.SourceVersion != 0) {
        SourceVersion = other.SourceVersion;
      }
      if (other.value_ != null) {
        // Creates an empty ParameterValue only when none exists, then merges field by field, so
        // values already present and not set in other survive.
        if (value_ == null) {
          Value = new global::SelviZa.Stelvio.Reporting.Common.Grpc.ParameterValue();
        }
        Value.MergeFrom(other.Value);
      }
      // Combines both sets of unknown fields, so neither side's unrecognised data is lost.
      _unknownFields = pb::UnknownFieldSet.MergeFrom(_unknownFields, other._unknownFields);
    }

    [global::System.Diagnostics.DebuggerNonUserCodeAttribute, global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
    public void MergeFrom(pb::CodedInputStream input) {
      // Passes control to ReadRawMessage, which drives InternalMergeFrom below.
      input.ReadRawMessage(this);
    }
    [global::System.Diagnostics.DebuggerNonUserCodeAttribute, global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
    void pb::IBufferMessage.InternalMergeFrom(ref pb::ParseContext input) {
      uint tag;
      // Reads tags until ReadTag returns 0, which marks the end of this message's input. A scalar
      // tag that appears more than once ends with the last value read.
      while ((tag = input.ReadTag()) != 0)
      if ((int) tag <= 42) {
        switch(tag) {
          default:
            _unknownFields = pb::UnknownFieldSet.MergeFieldFrom(_unknownFields, ref input);
            break;
          case 8: {
            // Casting the raw int keeps numbers that DbTypeEnum does not name instead of dropping
            // them. The backing field is assigned directly.
            dbType_ = (global::SelviZa.Stelvio.Reporting.Common.Grpc.DbTypeEnum) input.ReadEnum();
            break;
          }
          case 16: {
            direction_ = (global::SelviZa.Stelvio.Reporting.Common.Grpc.ParameterDirectionEnum) input.ReadEnum();
            break;
          }
          case 24: {
            IsNullable = input.ReadBool();
            break;
          }
          case 34: {
            string value = _single_parameterName_codec.Read(ref input);
            // Uses the same presence rule as MergeFrom: an empty string read from input does not
            // replace a value already set.
            if (parameterName_ == null || value != "") {
              ParameterName = value;
            }
            break;
          }
          case 42: {
            pb::ByteString value = _single_precision_codec.Read(ref input);
            if (precision_ == null || value != pb::ByteString.Empty) {
              Precision = value;
            }
            break;
          }
        }
      } else {
        switch(tag) {
          default:
            _unknownFields = pb::UnknownFieldSet.MergeFieldFrom(_unknownFields, ref input);
            break;
          case 50: {
            pb::ByteString value = _single_scale_codec.Read(ref input);
            if (scale_ == null || value != pb::ByteString.Empty) {
              Scale = value;
            }
            break;
          }
          case 56: {
            Size = input.ReadInt32();
            break;
          }
          case 66: {
            string value = _single_sourceColumn_codec.Read(ref input);
            if (sourceColumn_ == null || value != "") {
              SourceColumn = value;
            }
            break;
          }
          case 72: {
            SourceColumnNullMapping = input.ReadBool();
            break;
          }
          case 80: {
            sourceVersion_ = (global::SelviZa.Stelvio.Reporting.Common.Grpc.DataRowVersionEnum) input.ReadEnum();
            break;
          }
          case 90: {
            // Repeated occurrences of tag 90 merge into the same ParameterValue instead of
            // creating a new one each time.
            if (value_ == null) {
              Value = new global::SelviZa.Stelvio.Reporting.Common.Grpc.ParameterValue();
            }
            input.ReadMessage(Value);
            break;
          }
        }
      }
    }

    /// <summary>
    /// Tags 34, 42, 50 and 66 are fields 4, 5, 6 and 8 with the length-delimited wire type 2.
    /// Write, size and read all use these codecs, so the tags stay consistent.
    /// </summary>
    private static readonly pb::FieldCodec<string> _single_parameterName_codec = pb::FieldCodec.ForClassWrapper<string>(34);
    private static readonly pb::FieldCodec<pb::ByteString> _single_precision_codec = pb::FieldCodec.ForClassWrapper<pb::ByteString>(42);
    private static readonly pb::FieldCodec<pb::ByteString> _single_scale_codec = pb::FieldCodec.ForClassWrapper<pb::ByteString>(50);
    private static readonly pb::FieldCodec<string> _single_sourceColumn_codec = pb::FieldCodec.ForClassWrapper<string>(66);
  }

  /// <summary>
  /// defines a DB command
  /// similar to https://msdn.microsoft.com/en-us/library/system.data.common.dbcommand
  /// </summary>
  public sealed class DatabaseCommand : pb::IMessage<DatabaseCommand>
      , pb::IBufferMessage
  {
    /// <summary>
    /// Each parse starts from an empty command: "" text, no parameters and a null timeout.
    /// </summary>
    private static readonly pb::MessageParser<DatabaseCommand> _parser = new pb::MessageParser<DatabaseCommand>(() => new DatabaseCommand());
    private pb::UnknownFieldSet _unknownFields;
    [global::System.Diagnostics.DebuggerNonUserCodeAttribute, global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
    public static pb::MessageParser<DatabaseCommand> Parser { get { return _parser; } }

    [global::System.Diagnostics.DebuggerNonUserCodeAttribute, global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
    public static pbr::MessageDescriptor Descriptor {
      // Index 2 picks the third message type in the same file descriptor, so it must keep matching
      // the declaration order there.
      get { return global::SelviZa.Stelvio.Reporting.Common.Grpc.DataAccessReflection.Descriptor.MessageTypes[2]; }
    }

    [global::System.Diagnostics.DebuggerNonUserCodeAttribute, global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
    pbr::MessageDescriptor pb::IMessage.Descriptor {
      get { return Descriptor; }
    }

    [global::System.Diagnostics.DebuggerNonUserCodeAttribute, global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
    public DatabaseCommand() {
    }

    /// <summary>
    /// The parameter list is cloned, so adding or removing entries on the copy does not change the
    /// original's list.
    /// </summary>
    [global::System.Diagnostics.DebuggerNonUserCodeAttribute, global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
    public DatabaseCommand(DatabaseCommand other) : this() {
      commandText_ = other.commandText_;
      parameters_ = other.parameters_.Clone();
      CommandTimeout = other.CommandTimeout;
      _unknownFields = pb::UnknownFieldSet.Clone(other._unknownFields);
    }

    [global::System.Diagnostics.DebuggerNonUserCodeAttribute, global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
    public DatabaseCommand Clone() {
      return new DatabaseCommand(this);
    }

    /// <summary>Field number for the "CommandText" field.</summary>
    public const int CommandTextFieldNumber = 1;
    /// <summary>
    /// Starts as "" and is never null, because the setter throws ArgumentNullException on null. An
    /// empty string is therefore how "no text" is represented.
    /// </summary>
    private string commandText_ = "";
    [global::System.Diagnostics.DebuggerNonUserCodeAttribute, global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
    public string CommandText {
      get { return commandText_; }
      set {
        commandText_ = pb::ProtoPreconditions.CheckNotNull(value, "value");
      }
    }

    /// <summary>Field number for the "Parameters" field.</summary>
    public const int ParametersFieldNumber = 2;
    /// <summary>
    /// Tag 18 is field 2, length-delimited. Each parameter is written as its own tagged entry, and
    /// order is preserved.
    /// </summary>
    private static readonly pb::FieldCodec<global::SelviZa.Stelvio.Reporting.Common.Grpc.DbParameterMessage> _repeated_parameters_codec
        = pb::FieldCodec.ForMessage(18, global::SelviZa.Stelvio.Reporting.Common.Grpc.DbParameterMessage.Parser);
    /// <summary>
    /// The list is readonly, so callers change it through Add, Remove or Clear and cannot swap in
    /// another list.
    /// </summary>
    private readonly pbc::RepeatedField<global::SelviZa.Stelvio.Reporting.Common.Grpc.DbParameterMessage> parameters_ = new pbc::RepeatedField<global::SelviZa.Stelvio.Reporting.Common.Grpc.DbParameterMessage>();
    [global::System.Diagnostics.DebuggerNonUserCodeAttribute, global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
    public pbc::RepeatedField<global::SelviZa.Stelvio.Reporting.Common.Grpc.DbParameterMessage> Parameters {
      get { return parameters_; }
    }

    /// <summary>Field number for the "CommandTimeout" field.</summary>
    public const int CommandTimeoutFieldNumber = 3;
    /// <summary>
    /// Tag 26 is field 3, written through an int32 wrapper. Null means no timeout was sent, while 0
    /// is a present value.
    /// </summary>
    private static readonly pb::FieldCodec<int?> _single_commandTimeout_codec = pb::FieldCodec.ForStructWrapper<int>(26);
    private int? commandTimeout_;
    [global::System.Diagnostics.DebuggerNonUserCodeAttribute, global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
    public int? CommandTimeout {
      get { return commandTimeout_; }
      set {
        commandTimeout_ = value;
      }
    }

    [global::System.Diagnostics.DebuggerNonUserCodeAttribute, global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
    public override bool Equals(object other) {
      return Equals(other as DatabaseCommand);
    }

    [global::System.Diagnostics.DebuggerNonUserCodeAttribute, global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
    public bool Equals(DatabaseCommand other) {
      if (ReferenceEquals(other, null)) {
        return false;
      }
      if (ReferenceEquals(other, this)) {
        return true;
      }
      // Text is compared by value, parameters element by element in order, and the nullable
      // timeout matches only when both sides are null or both hold the same number.
      if (CommandText != other.CommandText) return false;
      if(!parameters_.Equals(other.parameters_)) return false;
      if (CommandTimeout != other.CommandTimeout) return false;
      return Equals(_unknownFields, other._unknownFields);
    }

    [global::System.Diagnostics.DebuggerNonUserCodeAttribute, global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
    public override int GetHashCode() {
      int hash = 1;
      // Empty text adds nothing to the hash. The parameter list is always mixed in, even when it
      // is empty.
      if (CommandText.Length != 0) hash ^= CommandText.GetHashCode();
      hash ^= parameters_.GetHashCode();
      if (commandTimeout_ != null) hash ^= CommandTimeout.GetHashCode();
      if (_unknownFields != null) {
        hash ^= _unknownFields.GetHashCode();
      }
      return hash;
    }

    [global::System.Diagnostics.DebuggerNonUserCodeAttribute, global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
    public override string ToString() {
      return pb::JsonFormatter.ToDiagnosticString(this);
    }

    [global::System.Diagnostics.DebuggerNonUserCodeAttribute, global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
    public void WriteTo(pb::CodedOutputStream output) {
      output.WriteRawMessage(this);
    }
    [global::System.Diagnostics.DebuggerNonUserCodeAttribute, global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
    void pb::IBufferMessage.InternalWriteTo(ref pb::WriteContext output) {
      // Empty text is not written, so after a round trip "" and unset text are the same.
      if (CommandText.Length != 0) {
        output.WriteRawTag(10);
        output.WriteString(CommandText);
      }
      // An empty list writes nothing. Otherwise every parameter is written with tag 18 and its
      // length.
      parameters_.WriteTo(ref output, _repeated_parameters_codec);
      if (commandTimeout_ != null) {
        _single_commandTimeout_codec.WriteTagAndValue(ref output, CommandTimeout);
      }
      if (_unknownFields != null) {
        _unknownFields.WriteTo(ref output);
      }
    }

    [global::System.Diagnostics.DebuggerNonUserCodeAttribute, global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
    public int CalculateSize() {
      int size = 0;
      if (CommandText.Length != 0) {
        // ComputeStringSize counts the length prefix plus the UTF-8 bytes. For example, "SELECT 1"
        // gives 1 + 1 + 8 = 10 bytes.
        size += 1 + pb::CodedOutputStream.ComputeStringSize(CommandText);
      }
      size += parameters_.CalculateSize(_repeated_parameters_codec);
      if (commandTimeout_ != null) {
        size += _single_commandTimeout_codec.CalculateSizeWithTag(CommandTimeout);
      }
      if (_unknownFields != null) {
        size += _unknownFields.CalculateSize();
      }
      return size;
    }

    [global::System.Diagnostics.DebuggerNonUserCodeAttribute, global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
    public void MergeFrom(DatabaseCommand other) {
      if (other == null) {
        return;
      }
      // Empty text in other leaves our text unchanged.
      if (other.CommandText.Length != 0) {
        CommandText = other.CommandText;
      }
      // Appends other's parameters after ours instead of replacing them, so repeated merges
      // accumulate entries.
      parameters_.Add(other.parameters_);
      if (other.commandTimeout_ != null) {
        // Takes other's timeout when ours is absent or other's is non-zero. An existing 30 merged
        // with 0 stays 30, while a null merged with 0 becomes 0.
        if (commandTimeout_ == null || other.CommandTimeout != 0) {
          CommandTimeout = other.CommandTimeout;
        }
      }
      _unknownFields = pb::UnknownFieldSet.MergeFrom(_unknownFields, other._unknownFields);
    }

    [global::System.Diagnostics.DebuggerNonUserCodeAttribute, global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
    public void MergeFrom(pb::CodedInputStream input) {
      input.ReadRawMessage(this);
    }
    [global::System.Diagnostics.DebuggerNonUserCodeAttribute, global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
    void pb::IBufferMessage.InternalMergeFrom(ref pb::ParseContext input) {
      uint tag;
      while ((tag = input.ReadTag()) != 0)
      switch(tag) {
        default:
          _unknownFields = pb::UnknownFieldSet.MergeFieldFrom(_unknownFields, ref input);
          break;
        case 10: {
          // If the text tag appears more than once, the last string read wins.
          CommandText = input.ReadString();
          break;
        }
        case 18: {
          // Each tag 18 occurrence appends one parsed parameter, so entries accumulate in the
          // order they arrive.
          parameters_.AddEntriesFrom(ref input, _repeated_parameters_codec);
          break;
        }
        case 26: {
          int? value = _single_commandTimeout_codec.Read(ref input);
          // Uses the same presence rule as MergeFrom: a 0 read from input does not replace a
          // timeout already set.
          if (commandTimeout_ == null || value != 0) {
            CommandTimeout = value;
          }
          break;
        }
      }
    }

  }

  #endregion

}

#endregion Designer generated code
