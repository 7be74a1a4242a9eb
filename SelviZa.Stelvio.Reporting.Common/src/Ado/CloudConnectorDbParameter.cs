/*
 * Provides an ADO.NET parameter whose DbType is taken from an explicitly set type, else from the
 * runtime type of the assigned value, else String. Each assignment to Value maps the value's type
 * through GetValueType and caches the result, and ResetDbType drops the explicit type and maps the
 * held value again. The other properties just store what callers set, with Direction starting as
 * Input and SourceVersion as Default.
 */
namespace SelviZa.Stelvio.Reporting.Common.Ado
{
    using System;
    using System.Data;
    using System.Data.Common;

    /// <summary>
    /// Implementation of <see cref="DbParameter" /> that infers its <see cref="DbType" /> from the assigned value
    /// unless a type has been set explicitly.
    /// </summary>
    public class CloudConnectorDbParameter : DbParameter
    {
        /// <summary>
        /// default DbType
        /// </summary>
        private const DbType DEFAULT_DBTYPE = DbType.String;

        /// <summary>
        /// Type set through the DbType setter; null means none was set, and when present it wins
        /// over the inferred type.
        /// </summary>
        private DbType? _dbType;

        private object _value;

        /// <summary>
        /// Type inferred from the current value; null while the value is null.
        /// </summary>
        private DbType? _valueType;

        /// <inheritdoc />
        public override DbType DbType
        {
            get
            {
                // For example, an explicit Int64 with value 5 reads as Int64, no explicit type
                // with value 5 reads as Int32, and neither reads as String.
                return _dbType ?? _valueType ?? DEFAULT_DBTYPE;
            }

            set
            {
                _dbType = value;
            }
        }

        /// <inheritdoc />
        public override void ResetDbType()
        {
            // The explicit type is cleared and the type is inferred again from the held value, so
            // DbType reads as String only when no value is held.
            _dbType = null;
            _valueType = GetValueType(_value);
        }

        /// <inheritdoc />
        public override bool IsNullable { get; set; }

        /// <inheritdoc />
        public override string ParameterName { get; set; }

        /// <inheritdoc />
        public override byte Precision { get; set; }

        /// <inheritdoc />
        public override byte Scale { get; set; }

        /// <inheritdoc />
        public override int Size { get; set; }

        /// <inheritdoc />
        public override string SourceColumn { get; set; }

        /// <inheritdoc />
        public override bool SourceColumnNullMapping { get; set; }

        /// <inheritdoc />
        public override object Value
        {
            get
            {
                return this._value;
            }

            set
            {
                this._value = value;
                // Inference runs on every assignment, so DbType follows the latest value unless a
                // type was set explicitly; unsupported value types throw from this setter.
                this._valueType = this.GetValueType(_value);
            }
        }

        private DbType? GetValueType(object value)
        {
            var type = default(DbType?);

            if (value != null)
            {
                // Matches the exact runtime type name, so types such as Byte, Single, Guid or
                // DBNull.Value (which is not null) reach the default branch and throw.
                switch (value.GetType().FullName)
                {
                    case "System.Int16":
                        type = DbType.Int16;
                        break;

                    case "System.Int32":
                        type = DbType.Int32;
                        break;

                     case "System.Int64":
                        type = DbType.Int64;
                        break;

                    case "System.DateTime":
                        type = DbType.DateTime;
                        break;

                    case "System.Decimal":
                        type = DbType.Decimal;
                        break;

                    case "System.Double":
                        type = DbType.Double;
                        break;

                    case "System.String":
                        type = DbType.String;
                        break;

                    case "System.Boolean":
                        type = DbType.Boolean;
                        break;

                    default:
                        throw new NotSupportedException($"Type not supported {value.GetType().FullName}");
                }
            }

            return type;
        }

        /// <inheritdoc />
        public override ParameterDirection Direction { get; set; } = ParameterDirection.Input;

        /// <inheritdoc />
        public override DataRowVersion SourceVersion { get; set; } = DataRowVersion.Default;


    }
}
