using System.Reflection;

namespace Telrirex.Data.Nav
{
	[Obfuscation(Exclude = true)]
	internal enum NavFieldType
	{
		/// <summary>
		/// Most values are one less than the NavNativeFieldType value of the same name, for example
		/// Boolean 34047 against 34048. Values 1 to 14 have no native counterpart.
		/// </summary>
		Unknown = 0,
		BigInteger = 36095,
		Binary = 33791,
		BLOB = 33793,
		Boolean = 34047,
		Code = 35071,
		Date = 11775,
		DateFormula = 11797,
		DateTime = 37375,
		Decimal = 12799,
		Duration = 36863,
		GUID = 37119,
		Integer = 34559,
		Option = 35583,
		RecordID = 4988,
		TableFilter = 4912,
		Text = 11519,
		Time = 11776,
		OemText = 1,
		OemCode = 3,
		DecimalSqlDb = 5,
		IntegerSqlDb = 8,
		NVarCharSqlDb = 12,
		Media = 13,
		MediaSet = 14,
		// A type the product leaves out of field lists; no NAV field carries it.
		OtherNotIncluded = -1
	}
}
