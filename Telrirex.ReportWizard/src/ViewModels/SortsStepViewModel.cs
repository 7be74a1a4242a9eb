/*
 * Builds the sorts page. Each new sort row offers only the fields not already used by an earlier
 * sort row.
 */
using System;
using System.Linq;
using System.Reflection;

using GartaDex.Resources;

namespace Telrirex.ReportWizard.ViewModels
{
    [Obfuscation(Exclude = true)]
    internal class SortsStepViewModel : ReportFilterItemsViewModelBase
    {
        public SortsStepViewModel(Func<bool> canAddItem) : base(canAddItem, StringResources.SortCaption,
                                                                string.Empty, StringResources.SortPageCaption, StringResources.SortPageMessage)
        {
        }

        public override void AddItem()
        {
            // Rows without a chosen field add null to this list, which removes nothing from the
            // offered fields.
            var usedSortFields = Items.ToList().Select(v => v.SelectedField).ToList();
            var availableFields = AvailableFields.ToList();

            // The new row is numbered one past the current count. With two rows, it becomes row 3.
            var sortItemViewModel = new SortViewModel(availableFields.Except(usedSortFields).ToList(), Items.Count + 1,
                                                      RemoveCommand, Table, DataSourceName);

            AddItem(sortItemViewModel);
        }
    }
}
