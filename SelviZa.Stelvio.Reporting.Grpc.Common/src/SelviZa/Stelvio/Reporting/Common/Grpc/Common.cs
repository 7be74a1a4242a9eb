/*
 * Defines three protobuf enums that carry database parameter metadata over the wire: parameter
 * direction, row version and column data type. Each member's OriginalName attribute gives the name
 * written in the proto definition. Protobuf reflection and JSON formatting use that name instead
 * of the C# member name.
 */
using global::System;
using global::System.Diagnostics;
using global::System.Runtime.Serialization;
using global::System.Collections.Generic;
using global::Google.Protobuf;
using global::Google.Protobuf.Collections;
using pb = global::Google.Protobuf;
using pbc = global::Google.Protobuf.Collections;
using pbr = global::Google.Protobuf.Reflection;
namespace SelviZa.Stelvio.Reporting.Common.Grpc {

  #region Enums
  /// <summary>
  /// Values 1, 2, 3 and 6 equal those of System.Data.ParameterDirection, so an integer cast between
  /// the two keeps the member. ProtoDefault fills the zero slot that proto3 requires, and an unset
  /// field reads as ProtoDefault.
  /// </summary>
  public enum ParameterDirectionEnum {
    [pbr::OriginalName("ParameterDirectionEnum_ProtoDefault")] ProtoDefault = 0,
    [pbr::OriginalName("Input")] Input = 1,
    [pbr::OriginalName("Output")] Output = 2,
    [pbr::OriginalName("InputOutput")] InputOutput = 3,
    [pbr::OriginalName("ReturnValue")] ReturnValue = 6,
  }

  public enum DataRowVersionEnum {
    [pbr::OriginalName("DataRowVersionEnum_ProtoDefault")] ProtoDefault = 0,
    [pbr::OriginalName("Original")] Original = 256,
    [pbr::OriginalName("Current")] Current = 512,
    [pbr::OriginalName("Proposed")] Proposed = 1024,
    /// <summary>
    /// 1536 is 512 | 1024, the same combination System.Data.DataRowVersion uses for Default.
    /// </summary>
    [pbr::OriginalName("Default")] Default = 1536,
  }

  public enum DbTypeEnum {
    /// <summary>
    /// Unlike the other two enums, this one has no ProtoDefault member, so an unset field decodes
    /// as AnsiString.
    /// </summary>
    [pbr::OriginalName("AnsiString")] AnsiString = 0,
    [pbr::OriginalName("Binary")] Binary = 1,
    [pbr::OriginalName("Byte")] Byte = 2,
    [pbr::OriginalName("Boolean")] Boolean = 3,
    [pbr::OriginalName("Currency")] Currency = 4,
    [pbr::OriginalName("Date")] Date = 5,
    [pbr::OriginalName("DateTime")] DateTime = 6,
    [pbr::OriginalName("Decimal")] Decimal = 7,
    [pbr::OriginalName("Double")] Double = 8,
    [pbr::OriginalName("Guid")] Guid = 9,
    [pbr::OriginalName("Int16")] Int16 = 10,
    [pbr::OriginalName("Int32")] Int32 = 11,
    [pbr::OriginalName("Int64")] Int64 = 12,
    [pbr::OriginalName("Object")] Object = 13,
    /// <summary>
    /// The JSON name is SByte although the C# member is Sbyte; the UInt members differ in the same
    /// way.
    /// </summary>
    [pbr::OriginalName("SByte")] Sbyte = 14,
    [pbr::OriginalName("Single")] Single = 15,
    [pbr::OriginalName("String")] String = 16,
    [pbr::OriginalName("Time")] Time = 17,
    [pbr::OriginalName("UInt16")] Uint16 = 18,
    [pbr::OriginalName("UInt32")] Uint32 = 19,
    [pbr::OriginalName("UInt64")] Uint64 = 20,
    [pbr::OriginalName("VarNumeric")] VarNumeric = 21,
    [pbr::OriginalName("AnsiStringFixedLength")] AnsiStringFixedLength = 22,
    [pbr::OriginalName("StringFixedLength")] StringFixedLength = 23,
    [pbr::OriginalName("Xml")] Xml = 25,
    [pbr::OriginalName("DateTime2")] DateTime2 = 26,
    [pbr::OriginalName("DateTimeOffset")] DateTimeOffset = 27,
  }

  #endregion

}
