/*
 * Lists two ways of going to design: a plain one and a NoCalc variant.
 */
namespace Telrirex
{
    using System.Diagnostics.CodeAnalysis;

    [SuppressMessage("ReSharper", "InconsistentNaming")]
    enum GoToDesignType
    {
        GoToDesign,
        GoToDesignNoCalc,
    }
}
