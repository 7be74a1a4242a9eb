/*
 * Column type codes with explicit values that skip 5, 17 and 21 and do not follow declaration
 * order, so every member keeps its own explicit value.
 */
namespace Telrirex.Data.Ado
{
    // ReSharper disable once InconsistentNaming
    internal enum OracleDbType
    {
        BFile = 1,
        Blob = 2,
        Char = 3,
        Clob = 4,
        DateTime = 6,
        Float = 29,
        IntervalDayToSecond = 7,
        IntervalYearToMonth = 8,
        Long = 10,
        LongRaw = 9,
        NChar = 11,
        NClob = 12,
        Number = 13,
        NVarChar = 14,
        Raw = 15,
        RowId = 16,
        Timestamp = 18,
        TimestampWithLocalTimeZone = 19,
        TimestampWithTimeZone = 20,
        VarChar = 22,
        Unknown = 23
    }
}
