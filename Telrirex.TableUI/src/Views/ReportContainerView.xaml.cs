/*
 * Defines the handler signature for events that carry FieldRoutedEventArgs.
 */
namespace Telrirex.TableUI.Views
{
    internal delegate void FieldRoutedEventHandler(object sender, FieldRoutedEventArgs e);
}
