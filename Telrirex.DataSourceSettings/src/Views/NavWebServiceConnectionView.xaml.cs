/*
 * Code-behind for the web service connection panel: it asks the view model to refresh each time
 * the panel becomes visible, and keeps the view model's SOAP and OData enabled flags opposite to
 * each other when either radio button is checked. Handlers do nothing when DataContext is not a
 * NavWebServiceConnectionViewModel.
 */
#pragma warning disable 1591
using System.Windows;
using System.Windows.Controls;
using Telrirex.Data.Shared.Nav;
using Telrirex.DataSourceSettings.ViewModels;

namespace Telrirex.DataSourceSettings.Views
{
    /// <summary>
    /// Interaction logic for NavWebServiceConnectionView.xaml
    /// </summary>
    [System.Reflection.Obfuscation(Exclude = true)]
    public partial class NavWebServiceConnectionView : UserControl
    {
        public NavWebServiceConnectionView()
        {
            this.InitializeComponent();
        }

        private void UserControl_IsVisibleChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            // IsVisibleChanged carries a boolean; hiding the panel (false) triggers no refresh.
            if ((bool) e.NewValue == true)
            {
                if (this.DataContext is NavWebServiceConnectionViewModel dataContext)
                {
                    dataContext.UpdateViewModel();
                }
            }
        }

        private void UseSoapWebServicesRadioButton_Checked(object sender, RoutedEventArgs e)
        {
            if (this.DataContext is NavWebServiceConnectionViewModel dataContext)
            {
                // Both flags are set so exactly one option is enabled after each check.
                dataContext.UseSoapEnabled.Value = true;
                dataContext.UseOdataEnabled.Value = false;

            }
        }

        private void UseOdataWebServicesRadioButton_Checked(object sender, RoutedEventArgs e)
        {
            if (this.DataContext is NavWebServiceConnectionViewModel dataContext)
            {
                dataContext.UseOdataEnabled.Value = true;
                dataContext.UseSoapEnabled.Value = false;
            }
        }
    }
}
