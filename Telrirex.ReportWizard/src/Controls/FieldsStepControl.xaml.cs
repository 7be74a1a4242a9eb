/*
 * Code-behind for the fields step view that copies the list's selection changes onto the view
 * model, marking each removed or added field's entry in FieldsStepViewModel.AvailableFields,
 * matched by Name, as unselected or selected.
 */
using System.Linq;

namespace Telrirex.ReportWizard.Controls
{
    /// <summary>
    /// Interaction logic for FieldsStepControl.xaml
    /// </summary>
    public partial class FieldsStepControl
    {
        public FieldsStepControl()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Removals are applied before additions, so a field in both RemovedItems and AddedItems
        /// ends up selected. Items with no name match are ignored, and nothing happens when
        /// DataContext is not a FieldsStepViewModel.
        /// </summary>
        private void SchemaObjectSelectionList_SelectionChanged(object sender, System.Windows.Controls.SelectionChangedEventArgs e)
        {
            var viewModel = DataContext as ViewModels.FieldsStepViewModel;
            if (viewModel != null)
            {
                foreach (ViewModels.FieldViewModel item in e.RemovedItems)
                {
                    var fld = viewModel.AvailableFields.FirstOrDefault(i => i.Name == item.Name);
                    if (fld != null) fld.IsSelected = false;
                }

                foreach (ViewModels.FieldViewModel item in e.AddedItems)
                {
                    var fld = viewModel.AvailableFields.FirstOrDefault(i => i.Name == item.Name);
                    if (fld != null) fld.IsSelected = true;
                }
            }
        }
    }
}
