/*
 * Hairline is 1 and Thin 2; no member is 0.
 */
using System.Reflection;

namespace Telrirex.Excel.Shared.Models
{
    [Obfuscation(Exclude = true)]
    internal enum BorderWeight
    {
        Thin = 2,
        Hairline = 1,
        Medium = -4138,
        Thick = 4
    }
}
