using System.Reflection;

namespace Telrirex.Framework
{
    [Obfuscation(Exclude = true)]
    internal enum DropResultTypes
    {
        Records,
        Values,

        // Table drops: the table itself, neither records nor values.
        Default
    }
}
