// Stand-in for the Active Directory object picker dialog (CubicOrange.Windows.Forms.ActiveDirectory),
// which NuGet does not serve. There is no directory picker on these machines: the dialog is
// always cancelled and selects nothing.
using System;
using System.Windows.Forms;

namespace CubicOrange.Windows.Forms.ActiveDirectory
{
    [Flags]
    public enum ObjectTypes
    {
        None = 0,
        Users = 0x1,
        WellKnownPrincipals = 0x10,
    }

    [Flags]
    public enum Locations
    {
        None = 0,
        LocalComputer = 0x1,
        EnterpriseDomain = 0x8,
    }

    public class DirectoryObject
    {
        public string Name { get; }
        public string Path { get; }
    }

    public class DirectoryObjectPickerDialog : CommonDialog
    {
        public ObjectTypes AllowedObjectTypes { get; set; }
        public ObjectTypes DefaultObjectTypes { get; set; }
        public Locations AllowedLocations { get; set; }
        public Locations DefaultLocations { get; set; }
        public bool MultiSelect { get; set; }
        public DirectoryObject SelectedObject { get; private set; }

        public override void Reset()
        {
            SelectedObject = null;
        }

        protected override bool RunDialog(IntPtr hwndOwner) => false;
    }
}
