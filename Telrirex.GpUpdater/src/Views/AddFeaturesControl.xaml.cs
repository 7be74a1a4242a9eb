/*
 * Code-behind that lets the user pick a table relationships file for the AddFeaturesViewModel held
 * in DataContext, through a Browse command.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using Telrirex.GpUpdater.ViewModels;
using GartaDex.Resources;
using Microsoft.Win32;
using Environment = System.Environment;

namespace Telrirex.GpUpdater.Views
{
    /// <summary>
    /// Interaction logic for AddFeaturesControl.xaml
    /// </summary>
    public partial class AddFeaturesControl : UserControl
    {
        public AddFeaturesControl()
        {
            InitializeComponent();
        }

        /// <summary>
        /// When DataContext is not the view model, CanExecute stays at its default of false;
        /// otherwise browsing is enabled only while default table relationships are turned off.
        /// </summary>
        private void Browse_CanExecute(object sender, CanExecuteRoutedEventArgs e)
        {
            if (!(DataContext is AddFeaturesViewModel viewModel))
            {
                return;
            }

            e.CanExecute = !viewModel.UseDefaultTableRelationships;
        }

        private void Browse_Executed(object sender, ExecutedRoutedEventArgs e)
        {
            var viewModel = (AddFeaturesViewModel)DataContext;
            var dialog = new OpenFileDialog
            {
                InitialDirectory = Environment.GetFolderPath(Environment.SpecialFolder.Personal),
                CheckFileExists = true,
                CheckPathExists = true,
                Multiselect = false,
                Title = StringResources.OpenFileDialogCaption,
                Filter = StringResources.AllFilesCaption + @" (*.*)|*.*"
            };

            // ShowDialog returns null or false on cancel, which leaves the stored path unchanged;
            // the cast requires the control's Parent to be a Window.
            var result = dialog.ShowDialog((Window)Parent);
            if (result != null && result.Value)
            {
                viewModel.TableRelationshipsFilePath = dialog.FileName;
            }
        }
    }
}
