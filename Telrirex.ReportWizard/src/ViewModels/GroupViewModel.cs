/*
 * One grouping row. Its caption reads "1. " plus the group-by text for the first row and "n. "
 * plus the then-by text for every later row. Update renumbers the row and rebuilds its field list
 * from the step's fields minus those chosen by other rows.
 */
using System.Collections.Generic;
using System.Linq;

using GartaDex;
using GartaDex.Resources;

namespace Telrirex.ReportWizard.ViewModels
{
    [System.Reflection.Obfuscation(Exclude = true)]
    internal class GroupViewModel : ReportFilterItemViewModelBase
    {
        public GroupViewModel(List<FieldViewModel> availableGroupFields, int groupPosition, System.Windows.Input.ICommand removeGroupCommand, TableViewModel table, string dataSourceName) : base(availableGroupFields, groupPosition, removeGroupCommand, table, dataSourceName)
        {
            ItemCaption = groupPosition == 1 ? string.Format("{0}. {1}", groupPosition, StringResources.GroupByCaption) : string.Format("{0}. {1}", groupPosition, StringResources.ThenByCaption);
        }
        public override void Update(List<FieldViewModel> availableGroupFields, List<FieldViewModel> selectedGroupFields, int groupPosition)
        {
            // Read before AvailableFields is cleared and assigned back afterwards, so the row
            // keeps its choice through the rebuild.
            FieldViewModel savedGroupField = SelectedField;
            ItemCaption = groupPosition == 1 ? string.Format("{0}. {1}", groupPosition, StringResources.GroupByCaption) : string.Format("{0}. {1}", groupPosition, StringResources.ThenByCaption);
            AvailableFields.Clear();
            SelectedField = savedGroupField;
            // This row's own choice is skipped by reference, so it stays on offer. For example,
            // with fields A, B and C, this row on A and another on B, the row is offered A and C.
            // The passed list is changed in place, which is why the caller hands in a fresh copy.
            foreach(FieldViewModel selectedGroupField in selectedGroupFields.Where((selectedGroupField) => !object.ReferenceEquals(savedGroupField, selectedGroupField)))
            {
                availableGroupFields.Remove(selectedGroupField);
            }
            AvailableFields.AddRange(availableGroupFields);
        }
    }
}
