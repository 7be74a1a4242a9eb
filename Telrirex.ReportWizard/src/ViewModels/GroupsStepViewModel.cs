using System;
using System.Collections.Generic;
using System.Linq;

using GartaDex;
using GartaDex.Resources;

namespace Telrirex.ReportWizard.ViewModels
{
    [System.Reflection.Obfuscation(Exclude = true)]
    internal class GroupsStepViewModel : ReportFilterItemsViewModelBase
    {
        public GroupsStepViewModel(Func<bool> canAddItem) : base(canAddItem, StringResources.GroupCaption, "", StringResources.GroupsPageCaption, StringResources.GroupsPageMessage)
        {
        }
        /// <summary>
        /// For example, with fields A, B and C and one group on A, the new row is created at
        /// position 2 with B and C and captioned as a then-by row.
        /// </summary>
        public override void AddItem()
        {
            List<FieldViewModel> fields = Items.Select(v => v.SelectedField).ToList();
            GroupViewModel newItem = new GroupViewModel(AvailableFields.ToList().Except(fields).ToList(), Items.Count + 1, RemoveCommand, Table, DataSourceName);
            AddItem(newItem);
        }
    }
}
