/*
 * Numeric codes for field data types. Every code except None is one higher than the NavFieldType
 * member of the same name (case aside), e.g. Integer 34560 against 34559.
 */
namespace Telrirex.Data.Nav.CFront
{
	internal enum NavisionFieldType
	{
		BigInteger = 36096,
		Binary = 33792,
		Blob = 33794,
		Boolean = 34048,
		Code = 35072,
		Date = 11776,
		DateFormula = 11798,
		DateTime = 37376,
		Decimal = 12800,
		Duration = 36864,
		Guid = 37120,
		Integer = 34560,
		None = 0,
		Option = 35584,
		RecordId = 4989,
		TableFilter = 4913,
		Text = 11520,
		Time = 11777
	}
}
