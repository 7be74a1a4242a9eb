/*
 * Six number format kinds; General is zero, hence the default value.
 */
using System.Reflection;

namespace GartaDex
{
    [Obfuscation(Exclude = true)]
    enum NumberFormats { General, Accounting, Date, Text, Number, Percent }
}
