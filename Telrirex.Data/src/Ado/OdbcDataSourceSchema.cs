/*
 * Maps ODBC type codes to the literal formatting, type tests and value parsing of the shared ADO
 * schema base, and creates fields for generic categories. Type codes are ints that each method
 * casts to OdbcType. CreateField produces those ints from the enum, so fields it creates feed back
 * into the same switches. The parameterless constructor is not case sensitive.
 */
using GartaDex;

using System;
using System.Data.Odbc;
using System.Globalization;

namespace Telrirex.Data.Ado
{
	internal class OdbcDataSourceSchema : AdoDataSourceSchema
	{
		#region Constructor
		public OdbcDataSourceSchema() : this( false ) { }

		public OdbcDataSourceSchema( bool caseSensitive )
			: base( caseSensitive, false )
		{ }
		#endregion Constructor

		#region Methods
		public override FieldInfo CreateField( string name, FieldCategories category )
		{
			switch (category)
			{
				case FieldCategories.String:
					// GetHashCode on an int-based enum yields its numeric value, so this stores
					// the OdbcType code that the other methods cast back.
					return new FieldInfo( name, OdbcType.VarChar.GetHashCode(), FieldClass.Normal );

				case FieldCategories.Date:
					return new FieldInfo( name, OdbcType.Date.GetHashCode(), FieldClass.Normal );

				case FieldCategories.Numeric:
					// Numeric maps to Int, so a field created this way parses as Int32 and rejects
					// a value such as "1.5". Decimal is the category for fractional values.
					return new FieldInfo( name, OdbcType.Int.GetHashCode(), FieldClass.Normal );

				case FieldCategories.Guid:
					return new FieldInfo( name, OdbcType.UniqueIdentifier.GetHashCode(), FieldClass.Normal );

				case FieldCategories.Boolean:
					return new FieldInfo( name, OdbcType.Bit.GetHashCode(), FieldClass.Normal );

				case FieldCategories.Decimal:
					return new FieldInfo( name, OdbcType.Decimal.GetHashCode(), FieldClass.Normal );

				default:
					// Any category not listed above throws rather than falling back to a default
					// type.
					throw new ArgumentException( string.Format( "Field category {0} is not recognized.", category ) );
			}
		}

		protected override string FormatLiteral( int fieldType, string literal )
		{
			switch ((OdbcType)fieldType)
			{
				case OdbcType.DateTime:
				case OdbcType.SmallDateTime:
				case OdbcType.Timestamp:
				case OdbcType.Date:
				case OdbcType.Time:
					// Timestamp is formatted as a date here, while IsBinaryType, not IsDateType,
					// lists it.
					return Literals.FormatDate( literal );

				case OdbcType.Binary:
				case OdbcType.Char:
				case OdbcType.Text:
				case OdbcType.VarChar:
					// Binary literals go through the same non-Unicode string formatting as Char
					// and VarChar. The N types below pass true instead.
					return Literals.FormatString( literal, false );

				case OdbcType.NChar:
				case OdbcType.NText:
				case OdbcType.NVarChar:
					return Literals.FormatString( literal, true );

				case OdbcType.Bit:
					return Literals.FormatBoolean( literal );

				case OdbcType.UniqueIdentifier:
					return Literals.FormatGuid( literal );

				case OdbcType.Decimal:
				case OdbcType.Numeric:
				case OdbcType.Double:
				case OdbcType.Real:
					return Literals.FormatRealNumber( literal );

				// Unlisted codes such as Int or BigInt return the literal unchanged, so "42" stays
				// 42.
				default:
					return literal;
			}
		}

		/// <summary>
		/// Covers the integer and real types. Bit is not numeric here, so it is handled only
		/// through its own literal and parse branches.
		/// </summary>
		protected override bool IsNumericType( int fieldType )
		{
			switch ((OdbcType)fieldType)
			{
				case OdbcType.BigInt:
				case OdbcType.Decimal:
				case OdbcType.Numeric:
				case OdbcType.Double:
				case OdbcType.Int:
				case OdbcType.Real:
				case OdbcType.SmallInt:
				case OdbcType.TinyInt:
					return true;

				default:
					return false;
			}
		}

		protected override bool IsBinaryType( int fieldType )
		{
			switch ((OdbcType)fieldType)
			{
				case OdbcType.Binary:
				case OdbcType.Image:
				case OdbcType.Timestamp:
				case OdbcType.VarBinary:
					return true;
				default:
					return false;
			}
		}

		protected override bool IsTextType( int fieldType )
		{
			switch ((OdbcType)fieldType)
			{
				case OdbcType.Char:
				case OdbcType.NChar:
				case OdbcType.NText:
				case OdbcType.NVarChar:
				case OdbcType.Text:
				case OdbcType.VarChar:
					return true;
				default:
					return false;
			}
		}

		protected override bool IsDateType( int fieldType )
		{
			switch ((OdbcType)fieldType)
			{
				case OdbcType.DateTime:
				case OdbcType.SmallDateTime:
				case OdbcType.Date:
				case OdbcType.Time:
					return true;
				default:
					return false;
			}
		}

		protected override bool IsGuidType( int fieldType )
		{
			return fieldType == (int)OdbcType.UniqueIdentifier;
		}

		/// <summary>
		/// The Convert calls use the culture argument, or the current culture when it is null. Bad input
		/// throws FormatException or OverflowException.
		/// </summary>
		protected override object ParseFieldValue( int fieldType, string value, CultureInfo culture )
		{
			// Each numeric case converts to the CLR type of matching width, so TinyInt "300" fails
			// because Byte holds only 0 to 255. Text, GUID and binary codes fall through and
			// return the string as given.
			switch ((OdbcType)fieldType)
			{
				case OdbcType.BigInt:
					return Convert.ToInt64( value, culture );

				case OdbcType.Bit:
					// Bit uses the base class IsTrue test instead of Convert.ToBoolean.
					return this.IsTrue( value );

				case OdbcType.DateTime:
				case OdbcType.SmallDateTime:
				case OdbcType.Date:
				case OdbcType.Time:
					return Convert.ToDateTime( value, culture );

				case OdbcType.Decimal:
				case OdbcType.Numeric:
					return Convert.ToDecimal( value, culture );

				case OdbcType.Double:
					return Convert.ToDouble( value, culture );

				case OdbcType.Int:
					return Convert.ToInt32( value, culture );

				case OdbcType.Real:
					return Convert.ToSingle( value, culture );

				case OdbcType.SmallInt:
					return Convert.ToInt16( value, culture );

				case OdbcType.TinyInt:
					return Convert.ToByte( value, culture );

				default:
					return value;
			}
		}

		protected override bool IsUnicodeType( int fieldType )
		{
			// Matches the same three N types that FormatLiteral formats with the Unicode flag set.
			return ((OdbcType)fieldType == OdbcType.NChar) ||
				   ((OdbcType)fieldType == OdbcType.NText) ||
				   ((OdbcType)fieldType == OdbcType.NVarChar);
		}
		#endregion Methods
	}
}
