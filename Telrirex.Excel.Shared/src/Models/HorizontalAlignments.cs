/*
 * Five members have negative values and none is 0, so default(HorizontalAlignments) matches no
 * member.
 */
using System.Reflection;

namespace Telrirex.Excel.Shared.Models
{
    [Obfuscation(Exclude = true)]
    internal enum HorizontalAlignments
    {
        General = 1,
        Left = -4131,
        Right = -4152,
        Center = -4108,
        CenterAcrossSelection = 7,
        Distributed = -4117,
        Fill = 5,
        Justify = -4130,
    }
}
