/*
 * Authentication kinds, valued Excel 0 and Domain 1.
 */
using System.Reflection;

namespace Telrirex.Framework
{
    [Obfuscation(Exclude = true)]
    internal enum AuthenticationTypes
    {
        Excel,
        Domain
    }
}
