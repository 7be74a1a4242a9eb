using System.Collections.ObjectModel;

namespace TalbeTia.UI
{
    /// <summary>
    /// A table or field offered for selection in the schema pickers.
    /// </summary>
    public interface ISelectableSchemaObject
    {
        bool IsSelected { get; set; }

        string Name { get; }

        string DisplayName { get; }

        ObservableCollection<ISelectableSchemaObject> Children { get; }
    }

    /// <summary>
    /// An item of ItemReorderList; Position is its 1-based place in the list.
    /// </summary>
    public interface IOrderedSchemaObject
    {
        int Position { get; set; }
    }
}
