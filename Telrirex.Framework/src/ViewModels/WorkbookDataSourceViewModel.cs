namespace Telrirex.Framework.ViewModels
{
    /// <summary>
    /// One OLAP connection of the active workbook, listed by name in the update pivot table data
    /// sources dialog.
    /// </summary>
    internal class WorkbookDataSourceViewModel
    {
        public WorkbookDataSourceViewModel(string name)
        {
            Name = name;
        }

        public string Name { get; }

        public override string ToString()
        {
            return Name;
        }
    }
}
