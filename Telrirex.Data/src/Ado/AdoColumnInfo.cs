/*
 * Describes one result column by position, name and built-in type, all read-only from outside, and
 * offers a static helper that turns text into a CLR value of a chosen built-in type.
 */
using System;

namespace Telrirex.Data.Ado
{
	internal class AdoColumnInfo
	{
		/// <summary>
		/// Gets the column index.
		/// </summary>
		public int Index { get; private set; }

		/// <summary>
		/// Gets the column name.
		/// </summary>
		public string Name { get; private set; }

		/// <summary>
		/// Gets the column data type.
		/// </summary>
		public BuiltInDataTypes Type { get; private set; }

		/// <summary>
		/// Initializes a new instance of the AdoColumnInfo class.
		/// </summary>
		public AdoColumnInfo(int index, string name, BuiltInDataTypes type)
		{
			// An empty name is rejected with ArgumentNullException just like a null one, and a
			// negative index with ArgumentOutOfRangeException.
			if (String.IsNullOrEmpty(name))
				throw new ArgumentNullException("name");
			if (index < 0)
				throw new ArgumentOutOfRangeException("index");

			Index = index;
			Name = name;
			Type = type;
		}

		/// <summary>
		/// Parses with the Convert methods, TimeSpan.Parse and the Guid constructor, so malformed
		/// or out-of-range text throws; for example "300" as Byte raises OverflowException and
		/// "abc" as Int raises FormatException.
		/// </summary>
		public static object ConvertValue(BuiltInDataTypes type, string value)
		{
			// Null or empty text yields null for every type, not DBNull.Value.
			if (String.IsNullOrEmpty(value))
				return null;

			switch (type)
			{
				case BuiltInDataTypes.Byte:
					return Convert.ToByte(value);
				case BuiltInDataTypes.SByte:
					return Convert.ToSByte(value);
				case BuiltInDataTypes.Int:
					return Convert.ToInt32(value);
				case BuiltInDataTypes.UInt:
					return Convert.ToUInt32(value);
				case BuiltInDataTypes.Short:
					return Convert.ToInt16(value);
				case BuiltInDataTypes.UShort:
					return Convert.ToUInt16(value);
				case BuiltInDataTypes.Long:
					return Convert.ToInt64(value);
				case BuiltInDataTypes.ULong:
					return Convert.ToUInt64(value);
				case BuiltInDataTypes.Float:
					return Convert.ToSingle(value);
				case BuiltInDataTypes.Double:
					return Convert.ToDouble(value);
				case BuiltInDataTypes.Decimal:
					return Convert.ToDecimal(value);
				case BuiltInDataTypes.Bool:
					return Convert.ToBoolean(value);
				case BuiltInDataTypes.Char:
					return Convert.ToChar(value);
				case BuiltInDataTypes.DateTime:
					return Convert.ToDateTime(value);
				case BuiltInDataTypes.TimeSpan:
					return TimeSpan.Parse(value);
				case BuiltInDataTypes.Guid:
					return new Guid(value);
				// Any non-empty text maps to DBNull.Value; the text itself is ignored.
				case BuiltInDataTypes.DBNull:
					return DBNull.Value;
				// Any other type gets the input text back unchanged.
				default:
					return value;
			}
		}
	}
}
