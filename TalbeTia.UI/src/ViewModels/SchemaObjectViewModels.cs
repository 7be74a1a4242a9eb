using System.Collections.Generic;

namespace TalbeTia.UI.ViewModels
{
    /// <summary>
    /// A schema object (a field of a table) that a lookup offers.
    /// </summary>
    public interface ISchemaObjectViewModel
    {
    }

    /// <summary>
    /// A lookup that picks one schema object out of the ones it offers.
    /// </summary>
    public interface ISchemaObjectLookupViewModel
    {
        ISchemaObjectViewModel SelectedObject { get; set; }

        IEnumerable<ISchemaObjectViewModel> AvailableObjects { get; set; }
    }
}
