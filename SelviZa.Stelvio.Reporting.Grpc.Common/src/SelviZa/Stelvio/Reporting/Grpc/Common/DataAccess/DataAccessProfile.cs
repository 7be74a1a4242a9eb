/*
 * Defines the AutoMapper profile that converts ADO.NET parameters, values and column schemas to
 * and from their gRPC message forms. The constructor builds one shared Type/string converter and
 * one composed object mapper, registers the mappings with them, and passes them to every helper
 * method that needs them. Parameter values cross the wire as a type name, a format and a string.
 * The type name comes from the value's runtime type, and the object mapper turns the value into
 * that string and back. Precision and scale travel as byte strings, and the three enums are
 * converted by casting their numbers.
 */
using System.Data;
using System.Data.Common;
using AutoMapper;
using Google.Protobuf;
using SelviZa.Stelvio.Reporting.Abstractions;
using SelviZa.Stelvio.Reporting.Grpc.Common.Converters;
using SelviZa.Stelvio.Reporting.Grpc.Common.Mappers;
using ReportingCommon = SelviZa.Stelvio.Reporting.Common;

namespace SelviZa.Stelvio.Reporting.Grpc.Common.DataAccess
{
    public class DataAccessProfile : Profile
    {
        /// <summary>
        /// Set once in the constructor, before any Map method runs, because the column-definition
        /// mappings below read it when they are registered.
        /// </summary>
        private readonly ITypeAndStringConverter _typeAndStringConverter;

        public DataAccessProfile()
        {
            var typeNameFormatProvider = new DefaultTypeNameFormatProvider();

            ITypeAndStringConverter primitivesAndLoadTypesConverter =
                new PrimitivesAndLoadedAssembliesTypeToStringConverter();
            ITypeAndStringConverter knownTypeConverter = new KnownTypeToStringConverter();
            // The composed converter is built from the primitives-and-loaded-assemblies converter
            // followed by the known-type converter, and the cache sits outside it. Repeated
            // Type/string lookups for the same column or parameter type go through the cache
            // first.
            _typeAndStringConverter =
                new CachedTypeAndStringConverter(
                    new ComposedTypeAndStringConverter(new[] { primitivesAndLoadTypesConverter, knownTypeConverter }));

            IObjectMapper primitivesObjectFactory = new PrimitiveObjectMapper();
            IObjectMapper enumObjectFactory = new EnumObjectMapper(_typeAndStringConverter);

            // Primitive and enum value mappers are composed into the single objectFactory. A value
            // whose type neither mapper handles makes every value mapping below throw
            // NotSupportedException.
            IObjectMapper objectFactory = new ComposedObjectMapper(new[] { primitivesObjectFactory, enumObjectFactory });

            // Both directions use the same converter instance, so a type name written by the
            // Type-to-string map can be read back by the string-to-Type map.
            CreateMap<string, System.Type>().ConvertUsing(_typeAndStringConverter);
            CreateMap<System.Type, string>().ConvertUsing(_typeAndStringConverter);

            MapDbTypeEnumToDbType();
            MapParamDirectionEnumtoParamDirection();
            MapDataRowVersionEnumToDataRowVersion();

            MapCloudConnectorDbParameterToDbParameterMessage(typeNameFormatProvider, objectFactory);
            MapDbParameterMessageToDbParameter(objectFactory);

            MapValueDescriptorToObject(objectFactory);
            MapValueDescriptorToString(objectFactory);

            MapDataRowToColumnDefinition(typeNameFormatProvider);
            MapDataColumnToColumnDefinition(typeNameFormatProvider);
            MapColumnDefinitionToDataColumn();
        }

        private void MapCloudConnectorDbParameterToDbParameterMessage(
            ITypeNameFormatProvider typeNameFormatProvider,
            IObjectMapper objectFactory)
        {
            // A precision or scale of zero becomes an empty ByteString, and any other value
            // becomes a one-byte string. For example, Precision 18 is sent as the single byte 18.
            // The reverse map turns an empty string back into 0.
            CreateMap<ReportingCommon.Ado.CloudConnectorDbParameter, ReportingCommon.Grpc.DbParameterMessage>()
                .ForMember(parameterMessage => parameterMessage.ParameterName,
                    e => e.MapFrom(ccParameter => ccParameter.ParameterName))
                .ForMember(parameterMessage => parameterMessage.Precision,
                    e => e.MapFrom((ccParameter, _) => ccParameter.Precision == 0
                        ? ByteString.Empty
                        : ByteString.CopyFrom(ccParameter.Precision)))
                .ForMember(parameterMessage => parameterMessage.Scale,
                    e => e.MapFrom((ccParameter, _) => ccParameter.Scale == 0
                        ? ByteString.Empty
                        : ByteString.CopyFrom(ccParameter.Scale)))
                .ForMember(parameterMessage => parameterMessage.Value,
                    e => e.MapFrom((ccParameter, _) =>
                    {
                        // With no value, the message's Value member is left null, and the reverse
                        // map also yields null for it.
                        if (ccParameter.Value == null)
                        {
                            return null;
                        }

                        // The type is taken from the runtime value, not from the declared DbType.
                        // A boxed decimal is therefore described by the assembly-qualified name of
                        // System.Decimal, and the format is looked up from that name.
                        var dataType = ccParameter.Value.GetType().AssemblyQualifiedName;
                        var valueDescriptor = new ValueDescriptor<object>(
                            dataType,
                            typeNameFormatProvider.GetFormat(dataType),
                            ccParameter.Value);
                        // A value type that the composed mapper cannot turn into a string stops
                        // the whole parameter mapping with NotSupportedException.
                        if (!objectFactory.ToString(valueDescriptor, out var parameterString))
                        {
                            throw new System.NotSupportedException("Data Type not supported '" + valueDescriptor.DataType + "'");
                        }

                        return new ReportingCommon.Grpc.ParameterValue
                        {
                            Value = parameterString,
                            Type = valueDescriptor.DataType,
                            Format = valueDescriptor.Format
                        };
                    }));
        }

        private void MapColumnDefinitionToDataColumn()
        {
            // Reverse of the column-definition maps. The DataType string is turned back into a
            // Type through the string-to-Type map registered in the constructor. Ordinal, IsKey
            // and Format are not carried back, and every other DataColumn member is ignored.
            CreateMap<ReportingCommon.Grpc.ColumnDefinition, DataColumn>()
                .ForMember(dataColumn => dataColumn.ColumnName,
                    options => options.MapFrom(columnDefinition => columnDefinition.Name))
                .ForMember(dataColumn => dataColumn.DataType,
                    options => options.MapFrom(columnDefinition => columnDefinition.DataType))
                .ForMember(dataColumn => dataColumn.AllowDBNull,
                    options => options.MapFrom(columnDefinition => columnDefinition.IsNullable))
                .ForMember(dataColumn => dataColumn.MaxLength,
                    options => options.MapFrom(columnDefinition => columnDefinition.Size))
                .ForMember(dataColumn => dataColumn.Unique,
                    options => options.MapFrom(columnDefinition => columnDefinition.IsUnique))
                .ForAllOtherMembers(options => options.Ignore());
        }

        private void MapDataColumnToColumnDefinition(ITypeNameFormatProvider typeNameFormatProvider)
        {
            // Maps a live DataColumn. The type is turned into a string by the shared converter,
            // and Format is then looked up from that string as it stands on the destination.
            CreateMap<DataColumn, ReportingCommon.Grpc.ColumnDefinition>()
                .ForMember(columnDefinition => columnDefinition.Name,
                    options => options.MapFrom(dataColumn => dataColumn.ColumnName))
                .ForMember(columnDefinition => columnDefinition.DataType,
                    options => options.ConvertUsing(_typeAndStringConverter, x => x.DataType))
                .ForMember(columnDefinition => columnDefinition.IsNullable,
                    options => options.MapFrom(dataColumn => dataColumn.AllowDBNull))
                .ForMember(columnDefinition => columnDefinition.Ordinal,
                    options => options.MapFrom(dataColumn => dataColumn.Ordinal))
                .ForMember(columnDefinition => columnDefinition.Size,
                    options => options.MapFrom(dataColumn => dataColumn.MaxLength))
                .ForMember(columnDefinition => columnDefinition.IsUnique,
                    options => options.MapFrom(dataColumn => dataColumn.Unique))
                .ForMember(columnDefinition => columnDefinition.Format,
                    options => options.MapFrom(
                        (
                            dataColumn,
                            columnDefinition) =>
                            typeNameFormatProvider.GetFormat(columnDefinition.DataType)))
                .ForAllOtherMembers(options => options.Ignore());
        }

        private void MapDataRowToColumnDefinition(ITypeNameFormatProvider typeNameFormatProvider)
        {
            // Reads one row of a column-schema table by its column names: ColumnName, DataType,
            // AllowDBNull, ColumnOrdinal, ColumnSize, IsUnique and IsKey. IsKey is read as bool?
            // and defaults to false, so a DBNull or missing key flag maps to false.
            CreateMap<DataRow, ReportingCommon.Grpc.ColumnDefinition>()
                .ForMember(columnDefinition => columnDefinition.Name,
                    options => options.MapFrom(dataRow => dataRow.Field<string>("ColumnName")))
                .ForMember(columnDefinition => columnDefinition.DataType,
                    options => options.ConvertUsing(_typeAndStringConverter, dataRow => dataRow.Field<System.Type>("DataType")))
                .ForMember(columnDefinition => columnDefinition.IsNullable,
                    options => options.MapFrom(dataRow => dataRow.Field<bool>("AllowDBNull")))
                .ForMember(columnDefinition => columnDefinition.Ordinal,
                    options => options.MapFrom(dataRow => dataRow.Field<int>("ColumnOrdinal")))
                .ForMember(columnDefinition => columnDefinition.Size,
                    options => options.MapFrom(dataRow => dataRow.Field<int>("ColumnSize")))
                .ForMember(columnDefinition => columnDefinition.IsUnique,
                    options => options.MapFrom(dataRow => dataRow.Field<bool>("IsUnique")))
                .ForMember(columnDefinition => columnDefinition.IsKey,
                    options => options.MapFrom((dataRow, _) => dataRow.Field<bool?>("IsKey") ?? false))
                .ForMember(columnDefinition => columnDefinition.Format,
                    options => options.MapFrom((dataRow, columnDefinition) => typeNameFormatProvider.GetFormat(columnDefinition.DataType)))
                .ForAllOtherMembers(options => options.Ignore());
        }

        private void MapDataRowVersionEnumToDataRowVersion()
        {
            // ProtoDefault is sent when the version was never set, and it maps to
            // DataRowVersion.Default. Every other member is cast by its number, so those numbers
            // must equal the DataRowVersion values.
            CreateMap<ReportingCommon.Grpc.DataRowVersionEnum, DataRowVersion>()
                .ConvertUsing(dataRowVersionEnum =>
                    dataRowVersionEnum == ReportingCommon.Grpc.DataRowVersionEnum.ProtoDefault
                        ? DataRowVersion.Default
                        : (DataRowVersion) dataRowVersionEnum);
        }

        /// <summary>
        /// Rebuilds a DbParameter from the message. Value, Precision and Scale are mapped
        /// explicitly here, and the remaining members are left to AutoMapper's defaults.
        /// </summary>
        private void MapDbParameterMessageToDbParameter(IObjectMapper objectFactory)
        {
            CreateMap<ReportingCommon.Grpc.DbParameterMessage, DbParameter>()
                .ForMember(p => p.Value, e => e.MapFrom((parameterMessage, _) =>
                {
                    if (parameterMessage.Value == null)
                    {
                        return null;
                    }

                    // Rebuilds the object from the type name, format and string sent by the other
                    // side, using the same objectFactory that produced the string.
                    if (!objectFactory.ToObject(
                        new ValueDescriptor<string>(
                            parameterMessage.Value.Type,
                            parameterMessage.Value.Format,
                            parameterMessage.Value.Value),
                        out var objectValue))
                    {
                        throw new System.NotSupportedException("Data Type not supported '" + parameterMessage.Value.Type + "'");
                    }

                    return objectValue;
                }))
                .ForMember(p => p.Precision, e => e.MapFrom((parameterMessage, _) =>
                {
                    if (parameterMessage.Precision == null || parameterMessage.Precision.IsEmpty)
                    {
                        return (byte) 0;
                    }

                    // Only the first byte is read, matching the one-byte string written by the
                    // forward map. A message with bytes {10} yields Precision 10.
                    return parameterMessage.Precision.ToByteArray()[0];
                }))
                .ForMember(p => p.Scale, e => e.MapFrom((parameterMessage, _) =>
                {
                    if (parameterMessage.Scale == null || parameterMessage.Scale.IsEmpty)
                    {
                        return (byte) 0;
                    }

                    // Scale follows the same rule as Precision: an empty or null string gives 0,
                    // otherwise the first byte is used.
                    return parameterMessage.Scale.ToByteArray()[0];
                }));
        }

        private void MapDbTypeEnumToDbType()
        {
            // A plain numeric cast with no ProtoDefault special case, so each DbTypeEnum number
            // must equal the matching DbType number.
            CreateMap<ReportingCommon.Grpc.DbTypeEnum, DbType>()
                .ConvertUsing(dbTypeEnum => (DbType) dbTypeEnum);
        }

        private void MapParamDirectionEnumtoParamDirection()
        {
            // An unset direction becomes Input. Other members are cast by number, so their values
            // must match ParameterDirection.
            CreateMap<ReportingCommon.Grpc.ParameterDirectionEnum, ParameterDirection>()
                .ConvertUsing(parameterDirectionEnum =>
                    parameterDirectionEnum == ReportingCommon.Grpc.ParameterDirectionEnum.ProtoDefault
                        ? ParameterDirection.Input
                        : (ParameterDirection) parameterDirectionEnum);
        }

        private void MapValueDescriptorToObject(IObjectMapper objectFactory)
        {
            // A standalone converter from a descriptor to its object, for callers that map
            // descriptors directly rather than whole parameters. It fails in the same way as the
            // parameter map when the type is not supported.
            CreateMap<ValueDescriptor<string>, object>()
                .ConvertUsing((valueDescriptor, _) =>
                    !objectFactory.ToObject(valueDescriptor, out var parameterValue)
                        ? throw new System.NotSupportedException("Data Type not supported '" + valueDescriptor.DataType + "'")
                        : parameterValue);
        }

        private void MapValueDescriptorToString(IObjectMapper objectFactory)
        {
            // The counterpart of the map above. It turns a typed value descriptor into its string
            // form and throws NotSupportedException for a type the object mapper cannot handle.
            CreateMap<ValueDescriptor<object>, string>()
                .ConvertUsing((valueDescriptor, _) =>
                    !objectFactory.ToString(valueDescriptor, out var parameterValue)
                        ? throw new System.NotSupportedException("Data Type not supported '" + valueDescriptor.DataType + "'")
                        : parameterValue);
        }
    }
}
