/*
 * A no-argument, void delegate matched to Outlook's sync-end event type by its TypeIdentifier
 * scope and name.
 */
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;

namespace Microsoft.Office.Interop.Outlook
{
    [TypeIdentifier("00062fff-0000-0000-c000-000000000046", "Microsoft.Office.Interop.Outlook.SyncObjectEvents_SyncEndEventHandler")]
    public delegate void SyncObjectEvents_SyncEndEventHandler();
}
