/*
 * Translates between generic field categories and OLE DB type codes held as plain ints.
 * CreateField picks one code per category, and the remaining overrides take such an int back, cast
 * it to OleDbType and switch on it. A code with no case falls to a default branch: the literal
 * unquoted, false, or the raw string. The code sets overlap unevenly. Variant counts as numeric
 * yet is quoted as a string, while every date code is handled alike by formatting, classification
 * and parsing.
 */
using GartaDex;

using System;
using System.Data.OleDb;
using System.Globalization;

namespace Telrirex.Data.Ado
{
	/// <summary>
	/// Maps OleDbType codes to literal formatting, type categories and value parsing. The flag is
	/// passed through to the base schema.
	/// </summary>
	internal class OleDataSourceSchema : AdoDataSourceSchema
	{
		#region Constructor
		public OleDataSourceSchema() : this( false ) { }

		/// <summary>
		/// isSqliteSchema defaults to false, so the parameterless constructor yields a
		/// case-insensitive, non-SQLite schema.
		/// </summary>
		public OleDataSourceSchema( bool caseSensitive, bool isSqliteSchema = false) : base( caseSensitive, isSqliteSchema ) { }
		#endregion Constructor

		#region Methods
		/// <summary>
		/// Each category maps to exactly one code, and Numeric becomes Integer rather than a wider
		/// type. Any other enum value, such as an int cast to FieldCategories, throws
		/// ArgumentException.
		/// </summary>
		public override FieldInfo CreateField( string name, FieldCategories category )
		{
			switch (category)
			{
				case FieldCategories.String:
					// The enum's hash code is its underlying value, so this stores the OleDbType
					// code.
					return new FieldInfo( name, OleDbType.VarChar.GetHashCode(), FieldClass.Normal );

				case FieldCategories.Date:
					return new FieldInfo( name, OleDbType.Date.GetHashCode(), FieldClass.Normal );

				case FieldCategories.Numeric:
					return new FieldInfo( name, OleDbType.Integer.GetHashCode(), FieldClass.Normal );

				case FieldCategories.Guid:
					return new FieldInfo( name, OleDbType.Guid.GetHashCode(), FieldClass.Normal );

				case FieldCategories.Boolean:
					return new FieldInfo( name, OleDbType.Boolean.GetHashCode(), FieldClass.Normal );

				case FieldCategories.Decimal:
					return new FieldInfo( name, OleDbType.Decimal.GetHashCode(), FieldClass.Normal );

				default:
					throw new ArgumentException( string.Format( "Field category {0} is not recognized.", category ) );
			}
		}

		/// <summary>
		/// Integer codes such as Integer, BigInt and SmallInt have no case here and fall to
		/// default, so "42" is emitted as 42 with no quoting.
		/// </summary>
		protected override string FormatLiteral( int fieldType, string literal )
		{
			switch ((OleDbType)fieldType)
			{
				// These five date codes are the same set IsDateType accepts and ParseFieldValue
				// converts to DateTime.
				case OleDbType.Date:
				case OleDbType.Filetime:
				case OleDbType.DBDate:
				case OleDbType.DBTime:
				case OleDbType.DBTimeStamp:
					return Literals.FormatDate( literal );

				// Variant and Binary are quoted as non-Unicode strings, yet IsNumericType also
				// counts Variant as numeric.
				case OleDbType.Variant:
				case OleDbType.Binary:
				case OleDbType.Char:
				case OleDbType.VarChar:
				case OleDbType.LongVarChar:
					return Literals.FormatString( literal, false );

				// BSTR and the wide char types take the Unicode string form, matching
				// IsUnicodeType.
				case OleDbType.BSTR:
				case OleDbType.WChar:
				case OleDbType.VarWChar:
				case OleDbType.LongVarWChar:
					return Literals.FormatString( literal, true );

				case OleDbType.Boolean:
					return Literals.FormatBoolean( literal );

				case OleDbType.Guid:
					return Literals.FormatGuid( literal );

				// Single is formatted as a real number, but the integer codes listed in
				// IsNumericType are not, so they pass through as given.
				case OleDbType.Single:
				case OleDbType.Double:
				case OleDbType.Currency:
				case OleDbType.Decimal:
				case OleDbType.Numeric:
				case OleDbType.VarNumeric:
					return Literals.FormatRealNumber( literal );

				default:
					return literal;
			}
		}

		/// <summary>
		/// Variant counts as numeric here, yet ParseFieldValue has no Variant case and returns its
		/// text unchanged.
		/// </summary>
		protected override bool IsNumericType( int fieldType )
		{
			switch ((OleDbType)fieldType)
			{
				case OleDbType.SmallInt:
				case OleDbType.Integer:
				case OleDbType.Single:
				case OleDbType.Double:
				case OleDbType.Currency:
				case OleDbType.Decimal:
				case OleDbType.Variant:
				case OleDbType.TinyInt:
				case OleDbType.UnsignedTinyInt:
				case OleDbType.UnsignedSmallInt:
				case OleDbType.UnsignedInt:
				case OleDbType.BigInt:
				case OleDbType.UnsignedBigInt:
				case OleDbType.Numeric:
				case OleDbType.VarNumeric:
					return true;

				default:
					return false;
			}
		}

		/// <summary>
		/// Only Binary also has a FormatLiteral case. LongVarBinary and VarBinary literals fall to
		/// the default there and pass through unformatted.
		/// </summary>
		protected override bool IsBinaryType( int fieldType )
		{
			switch ((OleDbType)fieldType)
			{
				case OleDbType.Binary:
				case OleDbType.LongVarBinary:
				case OleDbType.VarBinary:
					return true;
				default:
					return false;
			}
		}

		/// <summary>
		/// These seven codes are the four Unicode codes of IsUnicodeType plus Char, VarChar and
		/// LongVarChar.
		/// </summary>
		protected override bool IsTextType( int fieldType )
		{
			switch ((OleDbType)fieldType)
			{
				case OleDbType.BSTR:
				case OleDbType.Char:
				case OleDbType.WChar:
				case OleDbType.VarChar:
				case OleDbType.VarWChar:
				case OleDbType.LongVarChar:
				case OleDbType.LongVarWChar:
					return true;
				default:
					return false;
			}
		}

		protected override bool IsDateType( int fieldType )
		{
			switch ((OleDbType)fieldType)
			{
				case OleDbType.Date:
				case OleDbType.Filetime:
				case OleDbType.DBDate:
				case OleDbType.DBTime:
				case OleDbType.DBTimeStamp:
					return true;
				default:
					return false;
			}
		}

		protected override bool IsGuidType( int fieldType )
		{
			return fieldType == (int)OleDbType.Guid;
		}

		/// <summary>
		/// Parsing uses the culture argument through Convert, or the current culture when it is
		/// null. Unlisted types come back as the raw string.
		/// </summary>
		protected override object ParseFieldValue( int fieldType, string value, CultureInfo culture )
		{
			// Each Convert call throws FormatException for unreadable text and OverflowException
			// for text out of range, e.g. "300" for UnsignedTinyInt.
			switch ((OleDbType)fieldType)
			{
				case OleDbType.BigInt:
					return Convert.ToInt64( value, culture );

				case OleDbType.Boolean:
					return this.IsTrue( value );

				case OleDbType.Currency:
				case OleDbType.Decimal:
				case OleDbType.Numeric:
				case OleDbType.VarNumeric:
					return Convert.ToDecimal( value, culture );

				case OleDbType.Date:
				case OleDbType.Filetime:
				case OleDbType.DBDate:
				case OleDbType.DBTime:
				case OleDbType.DBTimeStamp:
					return Convert.ToDateTime( value, culture );

				case OleDbType.Double:
					return Convert.ToDouble( value, culture );

				case OleDbType.Integer:
				// Error codes parse as 32-bit integers alongside Integer.
				case OleDbType.Error:
					return Convert.ToInt32( value, culture );

				case OleDbType.Single:
					return Convert.ToSingle( value, culture );

				case OleDbType.SmallInt:
					return Convert.ToInt16( value, culture );

				case OleDbType.TinyInt:
					// OLE DB TinyInt is signed, so the range is -128..127, unlike ODBC TinyInt,
					// which parses as a byte.
					return Convert.ToSByte( value, culture );

				// The four unsigned codes reject negatives, so "-1" overflows for each of them.
				case OleDbType.UnsignedBigInt:
					return Convert.ToUInt64( value, culture );

				case OleDbType.UnsignedInt:
					return Convert.ToUInt32( value, culture );

				case OleDbType.UnsignedSmallInt:
					return Convert.ToUInt16( value, culture );

				case OleDbType.UnsignedTinyInt:
					return Convert.ToByte( value, culture );

				default:
					return value;
			}
		}

		/// <summary>
		/// This is the same set as the Unicode branch of FormatLiteral, so a code is treated as
		/// Unicode in both places or in neither.
		/// </summary>
		protected override bool IsUnicodeType( int fieldType )
		{
			switch ((OleDbType)fieldType)
			{
				case OleDbType.BSTR:
				case OleDbType.WChar:
				case OleDbType.LongVarWChar:
				case OleDbType.VarWChar:
					return true;

				default:
					return false;
			}
		}
		#endregion Methods
	}
}
