#pragma warning disable 1591, 0612, 3021
#region Designer generated code

using pb = global::Google.Protobuf;
using pbc = global::Google.Protobuf.Collections;
using pbr = global::Google.Protobuf.Reflection;
using scg = global::System.Collections.Generic;
namespace SelviZa.Stelvio.Reporting.Common.Grpc {

  /// <summary>Holder for reflection information generated from DataAccess/DataAccess.proto</summary>
  public static class DataAccessReflection {
    #region Descriptor
    /// <summary>File descriptor for DataAccess/DataAccess.proto</summary>
    public static pbr::FileDescriptor Descriptor {
      // Reading this property is enough to trigger the static constructor, so callers never see
      // the field before it is assigned. If the constructor throws, for example on a malformed
      // Base64 chunk or a descriptor that cannot be built, every later access to this class fails
      // with a TypeInitializationException instead of returning null.
      get { return descriptor; }
    }
    /// <summary>
    /// Assigned once, inside the static constructor, and not written anywhere else in this class.
    /// It holds the single descriptor instance that every read of Descriptor returns.
    /// </summary>
    private static pbr::FileDescriptor descriptor;

    /// <summary>
    /// The runtime runs a static constructor at most once per application domain, before the first
    /// static member is accessed. That makes building the descriptor a one-time cost, and two
    /// threads cannot both build it. Nothing here depends on call order beyond that first access.
    /// </summary>
    static DataAccessReflection() {
      // The chunks are joined in the order written and decoded as one Base64 stream, so their
      // order is part of the data. Moving, dropping or editing a chunk changes the decoded bytes.
      // It can raise a FormatException or produce a descriptor that no longer matches the type
      // table below.
      byte[] descriptorData = global::System.Convert.FromBase64String(
          string.Concat(
            "ChtEYXRhQWNjZXNzL0RhdGFBY2Nlc3MucHJvdG8SIWluc2lnaHRTb2Z0d2Fy",
            "ZS5zdGVsdmlvLnJlcG9ydGluZxoeZ29vZ2xlL3Byb3RvYnVmL3dyYXBwZXJz",
            "LnByb3RvGhtnb29nbGUvcHJvdG9idWYvZW1wdHkucHJvdG8ilwEKDlBhcmFt",
            "ZXRlclZhbHVlEisKBVZhbHVlGAEgASgLMhwuZ29vZ2xlLnByb3RvYnVmLlN0",
            "cmluZ1ZhbHVlEioKBFR5cGUYAiABKAsyHC5nb29nbGUucHJvdG9idWYuU3Ry",
            "aW5nVmFsdWUSLAoGRm9ybWF0GAMgASgLMhwuZ29vZ2xlLnByb3RvYnVmLlN0",
            "cmluZ1ZhbHVlIrkEChJEYlBhcmFtZXRlck1lc3NhZ2USPQoGRGJUeXBlGAEg",
            "ASgOMi0uaW5zaWdodFNvZnR3YXJlLnN0ZWx2aW8ucmVwb3J0aW5nLkRiVHlw",
            "ZUVudW0STAoJRGlyZWN0aW9uGAIgASgOMjkuaW5zaWdodFNvZnR3YXJlLnN0",
            "ZWx2aW8ucmVwb3J0aW5nLlBhcmFtZXRlckRpcmVjdGlvbkVudW0SEgoKSXNO",
            "dWxsYWJsZRgDIAEoCBIzCg1QYXJhbWV0ZXJOYW1lGAQgASgLMhwuZ29vZ2xl",
            "LnByb3RvYnVmLlN0cmluZ1ZhbHVlEi4KCVByZWNpc2lvbhgFIAEoCzIbLmdv",
            "b2dsZS5wcm90b2J1Zi5CeXRlc1ZhbHVlEioKBVNjYWxlGAYgASgLMhsuZ29v",
            "Z2xlLnByb3RvYnVmLkJ5dGVzVmFsdWUSDAoEU2l6ZRgHIAEoBRIyCgxTb3Vy",
            "Y2VDb2x1bW4YCCABKAsyHC5nb29nbGUucHJvdG9idWYuU3RyaW5nVmFsdWUS",
            "HwoXU291cmNlQ29sdW1uTnVsbE1hcHBpbmcYCSABKAgSTAoNU291cmNlVmVy",
            "c2lvbhgKIAEoDjI1Lmluc2lnaHRTb2Z0d2FyZS5zdGVsdmlvLnJlcG9ydGlu",
            "Zy5EYXRhUm93VmVyc2lvbkVudW0SQAoFVmFsdWUYCyABKAsyMS5pbnNpZ2h0",
            "U29mdHdhcmUuc3RlbHZpby5yZXBvcnRpbmcuUGFyYW1ldGVyVmFsdWUipgEK",
            "D0RhdGFiYXNlQ29tbWFuZBITCgtDb21tYW5kVGV4dBgBIAEoCRJJCgpQYXJh",
            "bWV0ZXJzGAIgAygLMjUuaW5zaWdodFNvZnR3YXJlLnN0ZWx2aW8ucmVwb3J0",
            "aW5nLkRiUGFyYW1ldGVyTWVzc2FnZRIzCg5Db21tYW5kVGltZW91dBgDIAEo",
            "CzIbLmdvb2dsZS5wcm90b2J1Zi5JbnQzMlZhbHVlIr8CCgxRdWVyeVJlcXVl",
            "c3QSQwoHQ29tbWFuZBgBIAEoCzIyLmluc2lnaHRTb2Z0d2FyZS5zdGVsdmlv",
            "LnJlcG9ydGluZy5EYXRhYmFzZUNvbW1hbmQSXAoPQ29tbWFuZEJlaGF2aW9y",
            "GAIgASgOMkMuaW5zaWdodFNvZnR3YXJlLnN0ZWx2aW8ucmVwb3J0aW5nLlF1",
            "ZXJ5UmVxdWVzdC5Db21tYW5kQmVoYXZpb3JFbnVtIosBChNDb21tYW5kQmVo",
            "YXZpb3JFbnVtEgsKB0RlZmF1bHQQABITCg9DbG9zZUNvbm5lY3Rpb24QIBIL",
            "CgdLZXlJbmZvEAQSDgoKU2NoZW1hT25seRACEhQKEFNlcXVlbnRpYWxBY2Nl",
            "c3MQEBIQCgxTaW5nbGVSZXN1bHQQARINCglTaW5nbGVSb3cQCCKfAQoLUXVl",
            "cnlSZXN1bHQSRQoITWV0YURhdGEYASABKAsyMS5pbnNpZ2h0U29mdHdhcmUu",
            "c3RlbHZpby5yZXBvcnRpbmcuUmVzdWx0TWV0YURhdGFIABI/CgdEYXRhUm93",
            "GAIgASgLMiwuaW5zaWdodFNvZnR3YXJlLnN0ZWx2aW8ucmVwb3J0aW5nLlJl",
            "c3VsdFJvd0gAQggKBmFjdGlvbiJWCg9Ob25RdWVyeVJlcXVlc3QSQwoHQ29t",
            "bWFuZBgBIAEoCzIyLmluc2lnaHRTb2Z0d2FyZS5zdGVsdmlvLnJlcG9ydGlu",
            "Zy5EYXRhYmFzZUNvbW1hbmQiJgoOTm9uUXVlcnlSZXN1bHQSFAoMUm93c0Fm",
            "ZmVjdGVkGAEgASgFIokBCgtTY2FsYXJWYWx1ZRIrCgVWYWx1ZRgBIAEoCzIc",
            "Lmdvb2dsZS5wcm90b2J1Zi5TdHJpbmdWYWx1ZRJNChBDb2x1bW5EZWZpbml0",
            "aW9uGAIgASgLMjMuaW5zaWdodFNvZnR3YXJlLnN0ZWx2aW8ucmVwb3J0aW5n",
            "LkNvbHVtbkRlZmluaXRpb24iSAoJUmVzdWx0Um93EjsKBlZhbHVlcxgBIAMo",
            "CzIrLmluc2lnaHRTb2Z0d2FyZS5zdGVsdmlvLnJlcG9ydGluZy5Sb3dWYWx1",
            "ZSI3CghSb3dWYWx1ZRIrCgVWYWx1ZRgBIAEoCzIcLmdvb2dsZS5wcm90b2J1",
            "Zi5TdHJpbmdWYWx1ZSJxChBEYXRhYmFzZU1ldGFkYXRhEhAKCERhdGFiYXNl",
            "GAEgASgJEhIKCkRhdGFTb3VyY2UYAiABKAkSFQoNU2VydmVyVmVyc2lvbhgD",
            "IAEoCRIgChhFbmZvcmNlc1R5cGVSZXN0cmljdGlvbnMYBCABKAgiZwoOUmVz",
            "dWx0TWV0YURhdGESRAoHQ29sdW1ucxgBIAMoCzIzLmluc2lnaHRTb2Z0d2Fy",
            "ZS5zdGVsdmlvLnJlcG9ydGluZy5Db2x1bW5EZWZpbml0aW9uEg8KB0hhc1Jv",
            "d3MYAiABKAgitAEKEENvbHVtbkRlZmluaXRpb24SDAoETmFtZRgBIAEoCRIQ",
            "CghEYXRhVHlwZRgCIAEoCRISCgpJc051bGxhYmxlGAMgASgIEgwKBFNpemUY",
            "BCABKAUSDwoHT3JkaW5hbBgFIAEoBRIQCghJc1VuaXF1ZRgGIAEoCBINCgVJ",
            "c0tleRgHIAEoCBIsCgZGb3JtYXQYCCABKAsyHC5nb29nbGUucHJvdG9idWYu",
            "U3RyaW5nVmFsdWUilwEKEEdldFNjaGVtYVJlcXVlc3QSNAoOQ29sbGVjdGlv",
            "bk5hbWUYASABKAsyHC5nb29nbGUucHJvdG9idWYuU3RyaW5nVmFsdWUSTQoM",
            "UmVzdHJpY3Rpb25zGAIgAygLMjcuaW5zaWdodFNvZnR3YXJlLnN0ZWx2aW8u",
            "cmVwb3J0aW5nLkdldFNjaGVtYVJlc3RyaWN0aW9uIkMKFEdldFNjaGVtYVJl",
            "c3RyaWN0aW9uEisKBVZhbHVlGAEgASgLMhwuZ29vZ2xlLnByb3RvYnVmLlN0",
            "cmluZ1ZhbHVlKvQCCgpEYlR5cGVFbnVtEg4KCkFuc2lTdHJpbmcQABIZChVB",
            "bnNpU3RyaW5nRml4ZWRMZW5ndGgQFhIKCgZCaW5hcnkQARILCgdCb29sZWFu",
            "EAMSCAoEQnl0ZRACEgwKCEN1cnJlbmN5EAQSCAoERGF0ZRAFEgwKCERhdGVU",
            "aW1lEAYSDQoJRGF0ZVRpbWUyEBoSEgoORGF0ZVRpbWVPZmZzZXQQGxILCgdE",
            "ZWNpbWFsEAcSCgoGRG91YmxlEAgSCAoER3VpZBAJEgkKBUludDE2EAoSCQoF",
            "SW50MzIQCxIJCgVJbnQ2NBAMEgoKBk9iamVjdBANEgkKBVNCeXRlEA4SCgoG",
            "U2luZ2xlEA8SCgoGU3RyaW5nEBASFQoRU3RyaW5nRml4ZWRMZW5ndGgQFxII",
            "CgRUaW1lEBESCgoGVUludDE2EBISCgoGVUludDMyEBMSCgoGVUludDY0EBQS",
            "DgoKVmFyTnVtZXJpYxAVEgcKA1htbBAZKnoKFlBhcmFtZXRlckRpcmVjdGlv",
            "bkVudW0SJwojUGFyYW1ldGVyRGlyZWN0aW9uRW51bV9Qcm90b0RlZmF1bHQQ",
            "ABIJCgVJbnB1dBABEg8KC0lucHV0T3V0cHV0EAMSCgoGT3V0cHV0EAISDwoL",
            "UmV0dXJuVmFsdWUQBiplChJEYXRhUm93VmVyc2lvbkVudW0SIwofRGF0YVJv",
            "d1ZlcnNpb25FbnVtX1Byb3RvRGVmYXVsdBAAEgwKB0RlZmF1bHQQgAwSDQoI",
            "T3JpZ2luYWwQgAISDQoIUHJvcG9zZWQQgAgyxAQKCkRhdGFBY2Nlc3MScgoN",
            "RXhlY3V0ZVJlYWRlchIvLmluc2lnaHRTb2Z0d2FyZS5zdGVsdmlvLnJlcG9y",
            "dGluZy5RdWVyeVJlcXVlc3QaLi5pbnNpZ2h0U29mdHdhcmUuc3RlbHZpby5y",
            "ZXBvcnRpbmcuUXVlcnlSZXN1bHQwARJ4Cg9FeGVjdXRlTm9uUXVlcnkSMi5p",
            "bnNpZ2h0U29mdHdhcmUuc3RlbHZpby5yZXBvcnRpbmcuTm9uUXVlcnlSZXF1",
            "ZXN0GjEuaW5zaWdodFNvZnR3YXJlLnN0ZWx2aW8ucmVwb3J0aW5nLk5vblF1",
            "ZXJ5UmVzdWx0EnAKDUV4ZWN1dGVTY2FsYXISLy5pbnNpZ2h0U29mdHdhcmUu",
            "c3RlbHZpby5yZXBvcnRpbmcuUXVlcnlSZXF1ZXN0Gi4uaW5zaWdodFNvZnR3",
            "YXJlLnN0ZWx2aW8ucmVwb3J0aW5nLlNjYWxhclZhbHVlEmIKE0dldERhdGFi",
            "YXNlTWV0YWRhdGESFi5nb29nbGUucHJvdG9idWYuRW1wdHkaMy5pbnNpZ2h0",
            "U29mdHdhcmUuc3RlbHZpby5yZXBvcnRpbmcuRGF0YWJhc2VNZXRhZGF0YRJy",
            "CglHZXRTY2hlbWESMy5pbnNpZ2h0U29mdHdhcmUuc3RlbHZpby5yZXBvcnRp",
            "bmcuR2V0U2NoZW1hUmVxdWVzdBouLmluc2lnaHRTb2Z0d2FyZS5zdGVsdmlv",
            "LnJlcG9ydGluZy5RdWVyeVJlc3VsdDABQjCqAi1JbnNpZ2h0U29mdHdhcmUu",
            "U3RlbHZpby5SZXBvcnRpbmcuQ29tbW9uLkdycGNiBnByb3RvMw=="));
      // The second argument lists the files this descriptor depends on, so names it refers to from
      // the wrappers and empty files can be resolved while the descriptor is cross-linked. The
      // type table starts with the three top-level enums and null for extensions, then holds one
      // entry per message, giving 15 in all, in the order the messages appear in the descriptor.
      // Each entry's name array is matched to fields by position. For example, DbParameterMessage
      // lists 11 names for its 11 fields. QueryResult adds the oneof name "Action", grouping
      // MetaData and DataRow so that setting one clears the other. QueryRequest registers
      // CommandBehaviorEnum as its nested enum.
      descriptor = pbr::FileDescriptor.FromGeneratedCode(descriptorData,
          new pbr::FileDescriptor[] { global::Google.Protobuf.WellKnownTypes.WrappersReflection.Descriptor, global::Google.Protobuf.WellKnownTypes.EmptyReflection.Descriptor, },
          new pbr::GeneratedClrTypeInfo(new[] {typeof(global::SelviZa.Stelvio.Reporting.Common.Grpc.DbTypeEnum), typeof(global::SelviZa.Stelvio.Reporting.Common.Grpc.ParameterDirectionEnum), typeof(global::SelviZa.Stelvio.Reporting.Common.Grpc.DataRowVersionEnum), }, null, new pbr::GeneratedClrTypeInfo[] {
            new pbr::GeneratedClrTypeInfo(typeof(global::SelviZa.Stelvio.Reporting.Common.Grpc.ParameterValue), global::SelviZa.Stelvio.Reporting.Common.Grpc.ParameterValue.Parser, new[]{ "Value", "Type", "Format" }, null, null, null),
            new pbr::GeneratedClrTypeInfo(typeof(global::SelviZa.Stelvio.Reporting.Common.Grpc.DbParameterMessage), global::SelviZa.Stelvio.Reporting.Common.Grpc.DbParameterMessage.Parser, new[]{ "DbType", "Direction", "IsNullable", "ParameterName", "Precision", "Scale", "Size", "SourceColumn", "SourceColumnNullMapping", "SourceVersion", "Value" }, null, null, null),
            new pbr::GeneratedClrTypeInfo(typeof(global::SelviZa.Stelvio.Reporting.Common.Grpc.DatabaseCommand), global::SelviZa.Stelvio.Reporting.Common.Grpc.DatabaseCommand.Parser, new[]{ "CommandText", "Parameters", "CommandTimeout" }, null, null, null),
            new pbr::GeneratedClrTypeInfo(typeof(global::SelviZa.Stelvio.Reporting.Common.Grpc.QueryRequest), global::SelviZa.Stelvio.Reporting.Common.Grpc.QueryRequest.Parser, new[]{ "Command", "CommandBehavior" }, null, new[]{ typeof(global::SelviZa.Stelvio.Reporting.Common.Grpc.QueryRequest.Types.CommandBehaviorEnum) }, null, null),
            new pbr::GeneratedClrTypeInfo(typeof(global::SelviZa.Stelvio.Reporting.Common.Grpc.QueryResult), global::SelviZa.Stelvio.Reporting.Common.Grpc.QueryResult.Parser, new[]{ "MetaData", "DataRow" }, new[]{ "Action" }, null, null),
            new pbr::GeneratedClrTypeInfo(typeof(global::SelviZa.Stelvio.Reporting.Common.Grpc.NonQueryRequest), global::SelviZa.Stelvio.Reporting.Common.Grpc.NonQueryRequest.Parser, new[]{ "Command" }, null, null, null),
            new pbr::GeneratedClrTypeInfo(typeof(global::SelviZa.Stelvio.Reporting.Common.Grpc.NonQueryResult), global::SelviZa.Stelvio.Reporting.Common.Grpc.NonQueryResult.Parser, new[]{ "RowsAffected" }, null, null, null),
            new pbr::GeneratedClrTypeInfo(typeof(global::SelviZa.Stelvio.Reporting.Common.Grpc.ScalarValue), global::SelviZa.Stelvio.Reporting.Common.Grpc.ScalarValue.Parser, new[]{ "Value", "ColumnDefinition" }, null, null, null),
            new pbr::GeneratedClrTypeInfo(typeof(global::SelviZa.Stelvio.Reporting.Common.Grpc.ResultRow), global::SelviZa.Stelvio.Reporting.Common.Grpc.ResultRow.Parser, new[]{ "Values" }, null, null, null),
            new pbr::GeneratedClrTypeInfo(typeof(global::SelviZa.Stelvio.Reporting.Common.Grpc.RowValue), global::SelviZa.Stelvio.Reporting.Common.Grpc.RowValue.Parser, new[]{ "Value" }, null, null, null),
            new pbr::GeneratedClrTypeInfo(typeof(global::SelviZa.Stelvio.Reporting.Common.Grpc.DatabaseMetadata), global::SelviZa.Stelvio.Reporting.Common.Grpc.DatabaseMetadata.Parser, new[]{ "Database", "DataSource", "ServerVersion", "EnforcesTypeRestrictions" }, null, null, null),
            new pbr::GeneratedClrTypeInfo(typeof(global::SelviZa.Stelvio.Reporting.Common.Grpc.ResultMetaData), global::SelviZa.Stelvio.Reporting.Common.Grpc.ResultMetaData.Parser, new[]{ "Columns", "HasRows" }, null, null, null),
            new pbr::GeneratedClrTypeInfo(typeof(global::SelviZa.Stelvio.Reporting.Common.Grpc.ColumnDefinition), global::SelviZa.Stelvio.Reporting.Common.Grpc.ColumnDefinition.Parser, new[]{ "Name", "DataType", "IsNullable", "Size", "Ordinal", "IsUnique", "IsKey", "Format" }, null, null, null),
            new pbr::GeneratedClrTypeInfo(typeof(global::SelviZa.Stelvio.Reporting.Common.Grpc.GetSchemaRequest), global::SelviZa.Stelvio.Reporting.Common.Grpc.GetSchemaRequest.Parser, new[]{ "CollectionName", "Restrictions" }, null, null, null),
            new pbr::GeneratedClrTypeInfo(typeof(global::SelviZa.Stelvio.Reporting.Common.Grpc.GetSchemaRestriction), global::SelviZa.Stelvio.Reporting.Common.Grpc.GetSchemaRestriction.Parser, new[]{ "Value" }, null, null, null)
          }));
    }
    #endregion

  }
}

#endregion Designer generated code
