/*
 * Turns filter literals into forms ready for SQL. Code values are upper-cased, durations become
 * milliseconds, date-formula unit words become unit characters, and local date-times are converted
 * to UTC. Record IDs are packed into a hex binary literal using the schema's primary keys. Each
 * override calls the base parser with setUpperLimit false and then applies SetUpperLimit itself,
 * so the upper limit is taken from the final transformed text.
 */
using System;
using System.Data;
using System.IO;
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;
using Telrirex.Data.Shared.Nav;
using GartaDex;

namespace Telrirex.Data.Nav
{
	internal class NavSqlFilterParser : NavFilterParser
	{
		private NavDataSourceSchema Schema { get; set; }

		public NavSqlFilterParser(NavDataSourceSchema schema, string closingDatePrefix = null, string booleanOptionString = null, string dateFormulaUnitString = null) : base(closingDatePrefix, booleanOptionString, dateFormulaUnitString)
		{
			if (schema == null)
			{
				throw new ArgumentNullException("schema");
			}
			Schema = schema;
		}

		protected override string ParseCodeLiteral(string literal, bool setUpperLimit)
		{
			literal = base.ParseCodeLiteral(literal, false);
			string ret = literal.ToUpper();

			if (setUpperLimit)
			{
				SetUpperLimit(ret);
			}
			return ret;
		}

		protected override string ParseDurationLiteral(string literal, bool setUpperLimit)
		{
			literal = base.ParseDurationLiteral(literal, false);
			TimeSpan span;
			if (TimeSpan.TryParse(literal, out span))
			{
				// For example, "01:30:00" parses to 1.5 hours and becomes "5400000". Text that
				// does not parse as a TimeSpan is passed on unchanged.
				literal = span.TotalMilliseconds.ToString();
			}
			if (setUpperLimit)
			{
				SetUpperLimit(literal);
			}
			return literal;
		}

		protected override string ParseDateFormulaLiteral(string literal, bool setUpperLimit)
		{
			literal = base.ParseDateFormulaLiteral(literal, false);
			// The comma-separated unit strings are indexed by enum value minus one, so their list
			// positions must match the numeric values of NavDateFormulaUnits.
			string[] unitStrings = DateFormulaUnitString.Split(',');

			// WD is replaced before the other units so that a shorter unit string contained in its
			// text cannot split it first.
			literal = literal.Replace(unitStrings[(int)NavDateFormulaUnits.WD - 1], Convert.ToString((char)NavDateFormulaUnits.WD));

			foreach (NavDateFormulaUnits value in Enum.GetValues(typeof(NavDateFormulaUnits)))
			{
				if (value != NavDateFormulaUnits.WD)
				{
					literal = literal.Replace(unitStrings[(int)value - 1], Convert.ToString((char)value));
				}
			}

			if (setUpperLimit)
			{
				SetUpperLimit(literal);
			}
			return literal;
		}

		protected override DateTime TransformDateTime(DateTime dateTime, bool isUtcDateTime, NavFieldType navFieldType)
		{
			// UTC values and Time fields go to the base with isUtcDateTime false. Every other
			// value is treated as local time and converted to UTC.
			if (isUtcDateTime || navFieldType == NavFieldType.Time)
			{
				return base.TransformDateTime(dateTime, false, navFieldType);
			}
			else
			{
				return dateTime.ToUniversalTime();
			}
		}

		protected override string ParseRecordIDLiteral(string literal, bool setUpperLimit)
		{
			// Expects "Table: values", for example "Customer: 10000,'A'". The table group takes
			// everything before the first colon.
			string rid_format = @"^(?<table>[^:]+)\s*:\s*(?<value>.+)$";
			literal = base.ParseRecordIDLiteral(literal, false);
			Match m = GartaDex.Regex.Match(literal, rid_format);
			NavTableInfo table;

			if (m.Success && Schema.Tables.TryGetSchemaObject(m.Groups["table"].Value, out table))
			{
				using (MemoryStream bin = new MemoryStream(448))
				{
					using (BinaryWriter writer = new BinaryWriter(bin))
					{
						// BinaryWriter writes little-endian, so table number 18 becomes the bytes
						// 12 00 00 00.
						writer.Write(table.Number);
						string value = m.Groups["value"].Value;
						string[] parts = StringExtensions.Split(value, ",", "'", false, true);
						// The number of parts must equal the number of primary key fields. The
						// parts are written in key order, followed by a two-byte zero terminator.
						if (table.PrimaryKey.Fields.Count == parts.Length)
						{
							for (int x = 0; x < parts.Length; x++)
							{
								WriteRecordIDFieldBytes(writer, table.PrimaryKey.Fields[x], parts[x]);
							}
							writer.Write((ushort)0);

							// The result is "0x" followed by uppercase hex digits with no
							// separators, for example "0x12000000…".
							return "0x" + BitConverter.ToString(bin.ToArray()).Replace("-", String.Empty);
						}
					}
				}
			}

			// Invalid RecordID filter
			throw new InvalidFilterException(CurrentFilter.Value);
		}

		private void WriteRecordIDFieldBytes(BinaryWriter writer, NavFieldInfo field, string literal)
		{
			// Only these five field types can appear in a record ID key; any other type throws.
			switch (field.Type)
			{
				case NavFieldType.Code:
					WriteRecordIDCodeFieldBytes(writer, literal);
					break;
				case NavFieldType.Option:
					WriteRecordIDOptionFieldBytes(writer, literal, field.OptionString, field.OptionStringCaption);
					break;
				case NavFieldType.Integer:
					WriteRecordIDIntegerFieldBytes(writer, literal);
					break;
				case NavFieldType.Date:
					WriteRecordIDDateFieldBytes(writer, literal);
					break;
				case NavFieldType.Boolean:
					WriteRecordIDBooleanBytes(writer, literal);
					break;
				default:
					throw new NavRecordIDFieldTypeNotSupportedException(field.Type.ToString());
			}
		}

		private void WriteRecordIDCodeFieldBytes(BinaryWriter writer, string literal)
		{
			writer.Write((Int16)0x7B02);
			literal = literal.ToUpper();
			// The buffer is one prefix byte, then the UTF-16 bytes, then two zero bytes. For
			// "10000" that is 1 + 10 + 2 = 13 bytes.
			byte[] literal_bytes = new byte[Encoding.Unicode.GetByteCount(literal) + 3];
			Encoding.Unicode.GetBytes(literal, 0, literal.Length, literal_bytes, 1);
			// The prefix is the length of an all-digit value shorter than 255 characters, so
			// "10000" gives 5. Any other value gives 255.
			literal_bytes[0] = GartaDex.Regex.IsMatch(literal, @"^\d+$") && literal.Length < 255 ? (byte)(literal.Length) : (byte)255;
			writer.Write(literal_bytes);
		}

		private void WriteRecordIDOptionFieldBytes(BinaryWriter writer, string literal, params string[] optionCaptionStrings)
		{
			writer.Write((UInt16)0x8B00);
			int index;
			// A numeric literal is used as the index directly. Otherwise the literal is matched
			// against the option captions. A negative result, including a literal such as "-1",
			// throws.
			if (!int.TryParse(literal, out index))
			{
				index = FindOptionIndex(literal, optionCaptionStrings);
			}
			if (index >= 0)
			{
				writer.Write(index);
			}
			else
			{
				throw new InvalidFilterException(CurrentFilter.Value);
			}
		}

		private void WriteRecordIDIntegerFieldBytes(BinaryWriter writer, string literal)
		{
			writer.Write((UInt16)0x8700);
			int n;
			if (int.TryParse(literal, out n))
			{
				writer.Write(n);
			}
			else
			{
				throw new InvalidFilterException(CurrentFilter.Value);
			}
		}

		private void WriteRecordIDDateFieldBytes(BinaryWriter writer, string literal)
		{
			writer.Write((UInt16)0x2E00);
			DateTime dt;
			if (DateTime.TryParse(literal, out dt))
			{
				// TICKS_IN_CLOCK times 1000 equals the number of ticks in one day.
				const long TICKS_IN_CLOCK = TimeSpan.TicksPerMillisecond * 86400;

				// Only DateTime.MinValue, with no time part, writes 0. Any other time on that
				// first day gives days == 0 and throws.
				if (dt == DateTime.MinValue)
				{
					writer.Write(0);
				}
				else
				{
					long ticks_in_day = TICKS_IN_CLOCK * 1000;
					int days = (int)(dt.Ticks / ticks_in_day);
					long time_part = dt.Ticks % ticks_in_day;

					// The flag is 1 only when the time is exactly 23:59:59 with zero milliseconds.
					int post_2000_flag = time_part == new DateTime(1, 1, 1, 23, 59, 59, 0).Ticks ? 1 : 0;
					if (days == 0)
					{
						throw new InvalidFilterException(CurrentFilter.Value);
					}
					else if (days == 1)
					{
						writer.Write((int)(1 + post_2000_flag));
					}
					else
					{
						// For example, days = 3 at midnight writes 737 + 2 + 0 = 739, and 23:59:59
						// on that day writes 740.
						writer.Write((int)(737 + (days - 2) * 2 + post_2000_flag));
					}
				}
			}
			else
			{
				throw new InvalidFilterException(CurrentFilter.Value);
			}
		}

		private void WriteRecordIDBooleanBytes(BinaryWriter writer, string literal)
		{
			writer.Write((UInt16)0x8500);
			bool value = ParseBooleanValue(literal);
			// The value is written as a four-byte int, 1 or 0.
			writer.Write(value ? 1 : 0);
		}

	}
}
