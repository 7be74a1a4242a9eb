using Telrirex.Data.Shared;

namespace Telrirex.Data
{
    /// <summary>
    /// A method that calculates special "CALCFIELD" field values. See IJetDataSource.CalcFieldDelegate for details.
    /// </summary>
    /// <param name="calcField">The "CALCFIELD" value to calculate</param>
    /// <param name="record">A struct describing the current record</param>
    /// <returns>The value to use as the value of the CALCFIELD</returns>
    internal delegate object CalcFieldDelegate(string calcField, RecordKey record);
}
