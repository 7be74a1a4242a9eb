/*
 * Explicit values mix negative and positive numbers; None is -4142, so default(BorderStyle), 0,
 * matches no member.
 */
using System.Reflection;

namespace Telrirex.Excel.Shared.Models
{
    [Obfuscation(Exclude = true)]
    internal enum BorderStyle
    {
        None = -4142,
        Continuous = 1,
        Dash = -4115,
        DashDot = 4,
        DashDotDot = 5,
        Dot = -4118,
        Double = -4119,
        SlantDashDot = 13
    }
}
