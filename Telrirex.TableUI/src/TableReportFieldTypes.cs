/*
 * Lists the kinds of field a table report can hold, each pinned to a fixed integer value.
 */
namespace Telrirex.TableUI
{
    [System.Reflection.Obfuscation(Exclude = true)]
    internal enum TableReportFieldTypes
    {
        Normal = 0,
        FlowField = 1,
        LinkField = 2,
        LinkSum = 3,
        FormulaField = 4
    }
}
