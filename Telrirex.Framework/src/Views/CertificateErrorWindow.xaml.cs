/*
 * Dialog reporting a certificate error; it can open the standard Windows certificate viewer for
 * the certificate held in its view model.
 */
using TalbeTia.UI.Windows;
using Telrirex.Framework.ViewModels;
using System.Security.Cryptography.X509Certificates;
using System.Windows;
using System.Windows.Controls;

namespace Telrirex.Framework.Views
{
    internal partial class CertificateErrorWindow : JetWindow
    {
        public CertificateErrorWindow()
        {
            InitializeComponent();
        }

        private void ViewCertificateButton_Click(object sender, RoutedEventArgs e)
        {
            // Wraps the window handle so the certificate viewer can use it as its owner.
            System.Runtime.InteropServices.HandleRef owner = new System.Runtime.InteropServices.HandleRef(this, Handle);
            // The DataContext must be a CertificateErrorViewModel, or the cast throws.
            X509Certificate2UI.DisplayCertificate(((CertificateErrorViewModel)DataContext).Certificate, owner.Handle);
        }

        private void OkButton_Click(object sender, RoutedEventArgs e)
        {
            Close();
        }
    }
}
