/*
 * Keeps a PasswordBox and the view model's run-as password in step in both directions. Typed
 * changes go into the view model as a SecureString, while a SecureString set as the box's own
 * DataContext is written into the box when it loads or when that DataContext changes.
 */
using Telrirex.Setup.BootstrapperLibrary.ViewModels;
using System.Security;
using System.Windows.Controls;
using GartaDex;

namespace Telrirex.Setup.BootstrapperLibrary.Views
{
  /// <summary>
  /// Interaction logic for ServiceConfigurationView.xaml
  /// </summary>
  internal partial class ServiceConfigurationView : UserControl
  {
    private ServiceConfigurationViewModel ViewModel => (ServiceConfigurationViewModel)this.DataContext;

    public ServiceConfigurationView()
    {
      this.InitializeComponent();
    }

    private void Password_Changed(object sender, System.Windows.RoutedEventArgs e)
    {
      var passwordBox = (PasswordBox)sender;
      var vm = this.DataContext as ServiceConfigurationViewModel;
      // Runs on every keystroke, so the view model always holds the box's current SecurePassword.
      vm.RunAsPassword = passwordBox.SecurePassword;
    }

    /// <summary>
    /// For updates from code behind, the binding doesn't update the control. This will update the control values from the view model.
    /// </summary>
    private void Password_Loaded(object sender, System.Windows.RoutedEventArgs e)
    {
      var passwordBox = sender as PasswordBox;
      // The box's own DataContext must be a SecureString; otherwise the box is left unchanged.
      if (passwordBox != null && passwordBox.DataContext is SecureString secureString)
      {
        // Setting Password raises PasswordChanged, so Password_Changed then writes the box's value
        // back to the view model.
        passwordBox.Password = secureString.ConvertToUnsecureString();
      }
    }

    /// <summary>
    /// Handles the case where the bound SecureString is replaced after loading.
    /// </summary>
    private void Password_DataContextChanged(object sender, System.Windows.DependencyPropertyChangedEventArgs e)
    {
      var passwordBox = sender as PasswordBox;
      if (passwordBox != null && passwordBox.DataContext is SecureString secureString)
      {
        passwordBox.Password = secureString.ConvertToUnsecureString();
      }
    }
  }
}
