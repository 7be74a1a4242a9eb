/*
 * Lets the bound `AdoDisplayViewModel` manage the display-language list. It loads the list when
 * the combo box drops down and resets it each time the view becomes visible.
 */
using Telrirex.DataSourceSettings.ViewModels;
using System;
using System.Diagnostics.CodeAnalysis;
using System.Windows;
using System.Windows.Controls;

namespace Telrirex.DataSourceSettings.Views
{
    [System.Reflection.Obfuscation(Exclude = true)]
    public partial class AdoDisplayView : UserControl
    {
        #region Constructors
        public AdoDisplayView()
        {
            InitializeComponent();
        }
        #endregion

        #region Private Methods
        /// <summary>
        /// Does nothing when `DataContext` is not an `AdoDisplayViewModel`.
        /// </summary>
        private void LoadDisplayLanguages()
        {
            if (DataContext is AdoDisplayViewModel adoDisplayViewModel)
            {
                adoDisplayViewModel.LoadDisplayLanguages();
            }
        }
        #endregion

        #region Events
        private void DisplayLanguagesComboBox_DropDownOpened(object sender, EventArgs e)
        {
            LoadDisplayLanguages();
        }

        private void AdoDisplayView_IsVisibleChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            // Reacts only to the change to visible, not to hiding, so the list is reset once each
            // time the view is shown again.
            if (e.NewValue is bool isVisible && isVisible)
            {
                if (DataContext is AdoDisplayViewModel adoDisplayViewModel)
                {
                    adoDisplayViewModel.ResetDisplayLanguageList();
                }
            }
        }
        #endregion
    }
}
