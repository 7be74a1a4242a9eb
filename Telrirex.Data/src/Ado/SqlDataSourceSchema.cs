/*
 * Supplies the SQL Server dialect for the ADO query builder. It maps abstract field categories to
 * SqlDbType codes and classifies those codes for the base schema's numeric, text, date, binary,
 * GUID and Unicode checks. It also renders literals, casts, TOP clauses and table hints in T-SQL
 * syntax. Field types travel as plain integers from SqlDbType.X.GetHashCode(), which for an
 * int-based enum is the member's value, so every method here can cast the integer back to
 * SqlDbType and switch on it. Each override either handles a SQL Server case itself or falls
 * through to the AdoDataSourceSchema implementation.
 */
using System;
using System.Data;
using System.Globalization;
using System.Text;
using Telrirex.Data.Shared;
using GartaDex;

namespace Telrirex.Data.Ado
{
    internal class SqlDataSourceSchema : AdoDataSourceSchema
    {
        /// <summary>
        /// Default schema: case-insensitive, and no NOLOCK hint is added to table references.
        /// </summary>
        public SqlDataSourceSchema() : this(false, false)
        {

        }

        /// <summary>
        /// The base receives caseSensitive plus a fixed false; useNoLockHint is stored here and
        /// read only by QualifyTable.
        /// </summary>
        public SqlDataSourceSchema(bool caseSensitive, bool useNoLockHint) : base(caseSensitive, false)
        {
            UseNoLockHint = useNoLockHint;
        }

        /// <summary>
        /// Decides whether NOLOCK joins the WITH (...) hint list built in QualifyTable.
        /// </summary>
        private bool UseNoLockHint { get; set; }

        /// <summary>
        /// Both special-link capabilities are reported as available for this dialect, with no
        /// condition.
        /// </summary>
        public override bool SupportsSpecialLinkFilters
        {
            get { return true; }
        }

        public override bool SupportsSpecialLinkFields
        {
            get { return true; }
        }

        /// <summary>
        /// Creates the field.
        /// </summary>
        /// <param name="name">The name.</param>
        /// <param name="category">The category.</param>
        /// <returns>
        /// Returns the Field.
        /// </returns>
        public override FieldInfo CreateField(string name, FieldCategories category)
        {
            //NOTE: For mysql, do not use VarChar or other types lowercase type name in FieldInfo type. It can lead to connection issues (notably .NET types shouldn't be used here while constructing an instance of IDataParameter see FieldInfo.type 
            //e.g. SqlDbType.VarChar.GetHashCode() NOT "VarChar"
            switch (category)
            {
                case FieldCategories.String:
                    // Each category maps to exactly one SqlDbType code. Numeric becomes Int and
                    // Decimal becomes Decimal, so whole and fractional numbers get different
                    // types. Any other category, including a value outside the enum, throws
                    // ArgumentException.
                    return new FieldInfo(name, SqlDbType.VarChar.GetHashCode(), FieldClass.Normal);
                case FieldCategories.Date:
                    return new FieldInfo(name, SqlDbType.Date.GetHashCode(), FieldClass.Normal);
                case FieldCategories.Numeric:
                    return new FieldInfo(name, SqlDbType.Int.GetHashCode(), FieldClass.Normal);
                case FieldCategories.Guid:
                    return new FieldInfo(name, SqlDbType.UniqueIdentifier.GetHashCode(), FieldClass.Normal);
                case FieldCategories.Boolean:
                    return new FieldInfo(name, SqlDbType.Bit.GetHashCode(), FieldClass.Normal);
                case FieldCategories.Decimal:
                    return new FieldInfo(name, SqlDbType.Decimal.GetHashCode(), FieldClass.Normal);
                default:
                    throw new ArgumentException(String.Format("Field category {0} is not recognized.", category));
            }
        }

        /// <summary>
        /// Tops the clause.
        /// </summary>
        /// <param name="limit">The limit.</param>
        /// <returns>
        /// Returns the string.
        /// </returns>
        public override string TopClause(int limit)
        {
            // There is no range check: TopClause(10) gives "TOP 10", and a zero or negative limit
            // is formatted the same way.
            return String.Format("TOP {0}", limit);
        }

        public override string CastValue(int fieldType, string value)
        {
            // A null value throws before any type check, so base.CastValue never receives null
            // from this override.
            if (value == null) {
                throw new ArgumentNullException("value");
            }

            // Only bit is handled here; for example, value "1" becomes "CAST(1 AS bit)". Every
            // other type code goes to the base implementation unchanged.
            if (fieldType == SqlDbType.Bit.GetHashCode()) {
                return String.Format("CAST({0} AS bit)", value);
            } else {
                return base.CastValue(fieldType, value);
            }
        }

        protected override string QualifyTable(string catalog, string schema, string table, string alias, string postfix, bool isIndexedView, bool appendHints)
        {
            // The base builds the qualified name first, and any hints are appended after it, so
            // they follow whatever alias or postfix the base placed there.
            string fromString = base.QualifyTable(catalog, schema, table, alias, postfix, isIndexedView, appendHints);

            // Hints are added only when the caller asks for them and at least one applies. NOLOCK
            // on and an indexed view give " WITH (NOLOCK,NOEXPAND)". NOLOCK alone gives " WITH
            // (NOLOCK)", and an indexed view alone gives " WITH (NOEXPAND)".
            if (appendHints && (UseNoLockHint || isIndexedView)) {
                StringBuilder sb = new StringBuilder(fromString);
                sb.Append(" WITH (");

                if (UseNoLockHint) {
                    sb.Append("NOLOCK");
                    // The comma is written only when NOEXPAND will follow, so the hint list never
                    // ends with a separator.
                    if (isIndexedView)
                        sb.Append(",");
                }

                if (isIndexedView) {
                    sb.Append("NOEXPAND");
                }

                sb.Append(")");

                fromString = sb.ToString();
            }

            return fromString;
        }

        protected override string FormatLiteral(int fieldType, string literal)
        {
            // Chooses the Literals formatter by type family. Binary and Variant go through the
            // non-Unicode string formatter. The true flag is passed only for NChar, NText and
            // NVarChar, the same set IsUnicodeType reports.
            switch ((SqlDbType)fieldType) {
                case SqlDbType.Bit:
                    return Literals.FormatBoolean(literal);
                case SqlDbType.Char:
                case SqlDbType.Binary:
                case SqlDbType.Text:
                case SqlDbType.VarChar:
                case SqlDbType.Variant:
                    return Literals.FormatString(literal, false);
                case SqlDbType.Date:
                case SqlDbType.DateTime:
                case SqlDbType.DateTime2:
                case SqlDbType.DateTimeOffset:
                case SqlDbType.SmallDateTime:
                    return Literals.FormatDate(literal);
                case SqlDbType.Decimal:
                case SqlDbType.Float:
                case SqlDbType.Money:
                case SqlDbType.Real:
                case SqlDbType.SmallMoney:
                    return Literals.FormatRealNumber(literal);
                case SqlDbType.NChar:
                case SqlDbType.NText:
                case SqlDbType.NVarChar:
                    return Literals.FormatString(literal, true);
                case SqlDbType.UniqueIdentifier:
                    return Literals.FormatGuid(literal);
                case SqlDbType.Time:
                    return Literals.FormatTime(literal);
            }

            // Types with no case above, such as Int or BigInt, are returned as the raw text
            // without any formatting.
            return literal;
        }

        protected override bool IsNumericType(int fieldType)
        {
            // Variant and Udt count as numeric here, while FormatLiteral sends Variant through the
            // string formatter.
            switch ((SqlDbType)fieldType) {
                case SqlDbType.BigInt:
                case SqlDbType.Decimal:
                case SqlDbType.Float:
                case SqlDbType.Int:
                case SqlDbType.Money:
                case SqlDbType.Real:
                case SqlDbType.SmallInt:
                case SqlDbType.SmallMoney:
                case SqlDbType.TinyInt:
                case SqlDbType.Variant:
                case SqlDbType.Udt:
                    return true;
                default:
                    return false;
            }
        }

        protected override bool IsBinaryType(int fieldType)
        {
            switch ((SqlDbType)fieldType) {
                case SqlDbType.Binary:
                case SqlDbType.Image:
                case SqlDbType.Timestamp:
                case SqlDbType.VarBinary:
                    return true;
                default:
                    return false;
            }
        }

        protected override bool IsTextType(int fieldType)
        {
            switch ((SqlDbType)fieldType) {
                case SqlDbType.Char:
                case SqlDbType.NChar:
                case SqlDbType.NText:
                case SqlDbType.NVarChar:
                case SqlDbType.Text:
                case SqlDbType.VarChar:
                    return true;
                default:
                    return false;
            }
        }

        protected override bool IsDateType(int fieldType)
        {
            switch ((SqlDbType)fieldType) {
                case SqlDbType.DateTime:
                case SqlDbType.SmallDateTime:
                case SqlDbType.Date:
                case SqlDbType.DateTime2:
                case SqlDbType.DateTimeOffset:
                    return true;
                default:
                    return false;
            }
        }

        protected override bool IsGuidType(int fieldType)
        {
            // A single type qualifies, so the integer code is compared directly instead of
            // switching.
            return (fieldType == SqlDbType.UniqueIdentifier.GetHashCode());
        }

        protected override object ParseFieldValue(int fieldType, string value, CultureInfo culture)
        {
            // Converts the text with the given culture into the CLR type that matches the column.
            // For example, BigInt "42" becomes the long 42, and a Real value becomes a float.
            switch ((SqlDbType)fieldType) {
                case SqlDbType.BigInt:
                    return Convert.ToInt64(value, culture);
                case SqlDbType.Bit:
                    return IsTrue(value);
                case SqlDbType.Date:
                case SqlDbType.DateTime:
                case SqlDbType.SmallDateTime:
                case SqlDbType.DateTime2:
                case SqlDbType.DateTimeOffset:
                    return Convert.ToDateTime(value, culture);
                case SqlDbType.Decimal:
                case SqlDbType.Money:
                case SqlDbType.SmallMoney:
                    // A decimal-family value that overflows System.Decimal or fails to parse as
                    // one is retried as a double. If the double conversion also fails, its
                    // exception propagates.
                    try {
                        return Convert.ToDecimal(value, culture);
                    } catch (OverflowException) {
                        return Convert.ToDouble(value, culture);
                    } catch (FormatException) {
                        return Convert.ToDouble(value, culture);
                    }
                case SqlDbType.Float:
                    return Convert.ToDouble(value, culture);
                case SqlDbType.Int:
                    return Convert.ToInt32(value, culture);
                case SqlDbType.Real:
                    return Convert.ToSingle(value, culture);
                case SqlDbType.SmallInt:
                    return Convert.ToInt16(value, culture);
                case SqlDbType.TinyInt:
                    return Convert.ToByte(value, culture);
            }

            // Types without a case, including every string type, come back as the original string.
            return value;
        }

        protected override string CastField(int fieldType, string field, bool isCodeField = false)
        {
            // A Text field becomes CAST(field AS VARCHAR(8000)) and an NText field becomes
            // CAST(field AS NVARCHAR(4000)). Variant gets the NVARCHAR cast only when isCodeField
            // is true; otherwise it falls through to the base.
            if (fieldType == SqlDbType.Text.GetHashCode()) {
                return $"CAST({field} AS VARCHAR(8000))";
            }
            if ((fieldType == SqlDbType.NText.GetHashCode()) || (isCodeField && fieldType == SqlDbType.Variant.GetHashCode()))
            {
                return $"CAST({field} AS NVARCHAR(4000))";
            }

            return base.CastField(fieldType, field, isCodeField);
        }

        protected override bool IsUnicodeType(int fieldType)
        {
            // Only the three N-prefixed character types are Unicode; VarChar, Char and Text are
            // not.
            SqlDbType type = (SqlDbType)fieldType;

            switch (type) {
                case SqlDbType.NChar:
                case SqlDbType.NText:
                case SqlDbType.NVarChar:
                    return true;
                default:
                    return false;
            }
        } 
    }
}
