using System;
using System.Windows;
using System.Windows.Controls;
using TalbeTia.UI;
using Telrirex.Snippets.ViewModels;

namespace Telrirex.Snippets.Views
{
  /// <summary>
  /// Specifies a method that handles a BreadCrumbDrop routed event.
  /// </summary>
  /// <param name="sender">The System.Object that fired this event.</param>
  /// <param name="e">The System.EventArgs that contains the event data.</param>
  internal delegate void BreadCrumbDropRoutedEventHandler(object sender, BreadCrumbDropEventArgs e);
}
