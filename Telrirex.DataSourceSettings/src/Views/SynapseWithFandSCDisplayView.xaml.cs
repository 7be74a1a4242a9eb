/*
 * Keeps the display-language list current: the view model loads languages whenever the dropdown
 * opens and resets the list whenever the control becomes visible, both skipped if DataContext
 * isn't SynapseWithFandSCDisplayViewModel.
 */
using Telrirex.DataSourceSettings.ViewModels;
using System;
using System.Reflection;
using System.Windows;
using System.Windows.Controls;

namespace Telrirex.DataSourceSettings.Views;

[Obfuscation(Exclude = true)]
public partial class SynapseWithFandSCDisplayView : UserControl
{
    public SynapseWithFandSCDisplayView()
    {
        InitializeComponent();
    }

    private void LoadDisplayLanguages()
    {
        (this.DataContext as SynapseWithFandSCDisplayViewModel)?.LoadDisplayLanguages();
    }


    private void DisplayLanguagesComboBox_DropDownOpened(object sender, EventArgs e)
    {
        LoadDisplayLanguages();
    }

    private void SynapseWithFandSCDisplayView_IsVisibleChanged(object sender, DependencyPropertyChangedEventArgs e)
    {
        // NewValue is a boxed bool, so this resets only when shown, never when hidden.
        if (e.NewValue is true)
        {
            (this.DataContext as SynapseWithFandSCDisplayViewModel)?.ResetDisplayLanguageList();
        }
    }
}
