namespace Telrirex.Browser.ViewModels
{
    /// <summary>
    /// An entry of a cube's member list: its place in the list and whether it is selected.
    /// </summary>
    internal interface ISelectableItem
    {
        int Index { get; set; }

        bool IsSelected { get; set; }
    }
}
