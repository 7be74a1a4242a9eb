/*
 * Native field type codes. Most equal NavisionFieldType, but Code and Text differ, Binary is
 * absent and BigText is added.
 */
namespace Telrirex.Data.Nav
{
	internal enum NavNativeFieldType
	{
		BigInteger = 36096,
		BigText = 37888,
		BLOB = 33794,
		Boolean = 34048,
		Code = 31490,
		Date = 11776,
		DateFormula = 11798,
		DateTime = 37376,
		Decimal = 12800,
		Duration = 36864,
		GUID = 37120,
		Integer = 34560,
		Option = 35584,
		RecordID = 4989,
		TableFilter = 4913,
		Text = 31489,
		Time = 11777
	}
}
