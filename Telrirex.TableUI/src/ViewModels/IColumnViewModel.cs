/*
 * Describes a column view model that can nest child columns of its own type, reports validation
 * errors through IDataErrorInfo, and can restore its header.
 */
using System.Collections.ObjectModel;
using System.ComponentModel;

namespace Telrirex.TableUI.ViewModels
{
    internal interface IColumnViewModel : IDataErrorInfo
    {
        string Header { get; set; }

        string DisplayName { get; }

        bool HasFormula { get; }

        bool IsDropSeparatorVisible { get; set; }

        ObservableCollection<IColumnViewModel> Columns { get; set; }

        void ResetHeader();
    }
}
