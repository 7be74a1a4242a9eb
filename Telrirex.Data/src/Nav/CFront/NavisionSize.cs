/*
 * Length and size limits for names, fields, keys, messages and records.
 */
namespace Telrirex.Data.Nav.CFront
{
	internal enum NavisionSize
	{
		MaxBinarySize = 250,
		/// <summary>
		/// 0x7fffffff is Int32.MaxValue, so BLOB size is limited only by the int range.
		/// </summary>
		MaxBlobSize = 0x7fffffff,
		MaxCompanyNameLength = 30,
		MaxDateFormulaSize = 32,
		MaxFieldNameLength = 30,
		MaxFieldSize = 250,
		MaxFieldsPerKey = 20,
		MaxMessageLength = 1000,
		MaxNumberOfKeys = 40,
		MaxPasswordLength = 30,
		MaxRecordIdSize = 224,
		MaxRecordSize = 4000,
		/// <summary>
		/// 0x100 is 256 and, below, 0x1c7 is 455.
		/// </summary>
		MaxServerNameLength = 0x100,
		MaxSumFieldsPerKey = 20,
		MaxTableFilterSize = 0x1c7,
		MaxTableNameLength = 30,
		MaxTextSize = 250,
		MaxUserIdLength = 20,
		None = 0
	}
}
