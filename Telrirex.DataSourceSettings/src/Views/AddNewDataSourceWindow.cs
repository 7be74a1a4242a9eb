/*
 * Collects the type and name for a new data source in a dialog, and returns `true` as the dialog
 * result only after the name passes checks. Both public properties read from the
 * `AddNewDataSourceViewModel` bound as `DataContext`. The save command, its can-execute check and
 * the Return key all go through `CanSave` and then `Save`. `Save` shows a warning and keeps the
 * window open when a check fails.
 */
using TalbeTia.UI.ViewModels;
using TalbeTia.UI.Windows;
using Telrirex.Services.Shared.Models.Activation;
using GartaDex;
using GartaDex.Resources;
using System;
using System.Diagnostics.CodeAnalysis;
using System.IO;
using System.Linq;
using System.Windows;
using System.Windows.Input;

namespace Telrirex.DataSourceSettings.Views
{
    [System.Reflection.Obfuscation(Exclude = true)]
    public partial class AddNewDataSourceWindow : JetWindow
    {
        #region Public Properties
        public DataSourceType DataSourceType
        {
            get
            {
                return AddNewDataSourceViewModel.ConvertedDataSourceType;
            }
        }

        public string DataSourceName
        {
            get
            {
                return AddNewDataSourceViewModel.DataSourceName;
            }
        }

        /// <summary>
        /// When `DataContext` is not an `AddNewDataSourceViewModel`, every read builds a new one,
        /// so values set on an earlier instance are not kept between reads.
        /// </summary>
        private AddNewDataSourceViewModel AddNewDataSourceViewModel
        {
            get
            {
                if (DataContext is AddNewDataSourceViewModel result)
                {
                    return result;
                }

                return new AddNewDataSourceViewModel(true, (ActivationToken)null, true, null);
            }
        }
        #endregion

        #region Construtors
        public AddNewDataSourceWindow()
        {
            InitializeComponent();
        }
        #endregion

        #region Commands
        private void SaveCommand_CanExecute(object sender, CanExecuteRoutedEventArgs e)
        {
            e.CanExecute = AddNewDataSourceViewModel.CanSave;
        }

        private void SaveCommand_Executed(object sender, ExecutedRoutedEventArgs e)
        {
            Save();
        }

        private void CloseCommand_CanExecute(object sender, CanExecuteRoutedEventArgs e)
        {
            e.CanExecute = true;
        }

        private void CloseCommand_Executed(object sender, ExecutedRoutedEventArgs e)
        {
            DialogResult = false;
            Close();
        }

        private void AddNewDataSourceWindow_OnKeyDown(object sender, KeyEventArgs e)
        {
            // Return saves only while `CanSave` is true. Marking the key handled then stops the
            // key from being processed any further.
            if (AddNewDataSourceViewModel.CanSave && e.Key == Key.Return)
            {
                Save();
                e.Handled = true;
            }
        }
        #endregion

        #region Private Methods
        private bool IsValidDataSourceName(string name)
        {
            // Passes only when the name contains none of the characters
            // `Path.GetInvalidFileNameChars` returns, so an empty name passes. A `null` name
            // throws at `Contains`.
            return Path.GetInvalidFileNameChars().All(invalidChar => !name.Contains(invalidChar));
        }

        private void Save()
        {
            // The character check runs before the existence lookup, so a name with invalid
            // characters gets that warning and is never looked up.
            if (!IsValidDataSourceName(DataSourceName))
            {
                JetMessageBoxNoHeader.Show(string.Format(StringResources.InvalidCharactersInDataSourceNameMessage, FileUtility.GetInvalidFileNameCharactersString()), this, JetDialogIcon.Warning, default, default, default, JetDialogButtons.OK);
                return;
            }

            if (Framework.JetDataSourceSettings.DataSources.Exists(DataSourceName))
            {
                JetMessageBoxNoHeader.Show(string.Format(StringResources.DataSourceAlreadyExistsMessage, DataSourceName), this, JetDialogIcon.Warning, default, default, default, JetDialogButtons.OK);
                return;
            }

            // A `true` result tells the caller that `DataSourceType` and `DataSourceName` passed
            // both checks and can be read.
            DialogResult = true;
            Close();
        }
        #endregion
    }
}
