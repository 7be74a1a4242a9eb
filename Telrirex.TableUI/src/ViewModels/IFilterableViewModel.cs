/*
 * Lets any view model expose its filter collection through one shared contract.
 */
namespace Telrirex.TableUI.ViewModels
{
    [System.Reflection.Obfuscation(Exclude = true)]
    internal interface IFilterableViewModel
    {
        FilterItemsViewModel<FilterViewModel> Filters { get; }
    }
}
