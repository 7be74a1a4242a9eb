/*
 * Code-behind for a data source form that opens a combo box's drop-down as soon as text is typed
 * into it.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace TalbeTia.UI.Controls
{
    [System.Reflection.Obfuscation(Exclude = true)]
    public partial class NewDataSourceControl : UserControl
    {
        public NewDataSourceControl()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Opening and at once closing the drop-down on load makes WPF build its popup and items
        /// before the user first opens it.
        /// </summary>
        private void DataSourceTypeComboBox_Loaded(object sender, RoutedEventArgs e)
        {
            var comboBox = sender as ComboBox;
            if (comboBox != null)
            {
                comboBox.IsDropDownOpen = true;
                comboBox.IsDropDownOpen = false;
            }
        }

        private void ComboBox_PreviewTextInput(object sender, TextCompositionEventArgs e)
        {
            var comboBox = sender as ComboBox;
            if (comboBox != null)
            {
                comboBox.IsDropDownOpen = true;
            }
        }
    }
}
