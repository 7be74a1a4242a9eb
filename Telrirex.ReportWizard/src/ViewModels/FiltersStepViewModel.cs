/*
 * Filter step of the report wizard: each added row is a StringFilterViewModel, numbered by its
 * position and offered only the fields that no existing filter has chosen.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using GartaDex;
using GartaDex.Resources;

namespace Telrirex.ReportWizard.ViewModels
{
    [System.Reflection.Obfuscation(Exclude = true)]
    internal class FiltersStepViewModel : ReportFilterItemsViewModelBase
    {
        public FiltersStepViewModel(Func<bool> canAddItem) : base(canAddItem, StringResources.FilterCaption, "", StringResources.FilterPageCaption, StringResources.FilterPageMessage)
        {
        }
        public override void AddItem()
        {
            // For example, with fields A, B and C and one filter on A, the new filter is created
            // at position 2 and offered B and C.
            List<FieldViewModel> fields = Items.Select(v => v.SelectedField).ToList();
            StringFilterViewModel newItem = new StringFilterViewModel(AvailableFields.ToList().Except(fields).ToList(), Items.Count + 1, RemoveCommand, Table, DataSourceName);
            AddItem(newItem);
        }
    }
}
