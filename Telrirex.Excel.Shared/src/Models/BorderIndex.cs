/*
 * Values are explicit and out of declaration order (Left is 7, Bottom 9); none is 0.
 */
using System.Reflection;

namespace Telrirex.Excel.Shared.Models
{
    [Obfuscation(Exclude = true)]
    internal enum BorderIndex
    {
        DiagonalDown = 5,
        DiagonalUp = 6,
        Bottom = 9,
        Left = 7,
        Right = 10,
        Top = 8,
        InsideHorizontal = 12,
        InsideVertical = 11
    }
}
