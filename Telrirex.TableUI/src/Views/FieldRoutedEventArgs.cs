/*
 * Carries the column view model affected by a bubbling field event, so handlers further up the
 * element tree can read which field was added or removed.
 */
using System.Reflection;
using System.Windows;
using Telrirex.TableUI.ViewModels;

namespace Telrirex.TableUI.Views
{
  [Obfuscation(Exclude = true)]
  internal class FieldRoutedEventArgs : RoutedEventArgs
  {
    public FieldRoutedEventArgs(IColumnViewModel field, RoutedEvent routedEvent = null, object source = null)
      : base(routedEvent, source)
    {
      Field = field;
    }

    public IColumnViewModel Field { get; private set; }
  }
}
