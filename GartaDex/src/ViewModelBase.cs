using System.ComponentModel;
using System.Reflection;
using System.Runtime.CompilerServices;

namespace GartaDex
{
  /// <summary>
  /// A base class for the ViewModel classes in the MVVM pattern.
  /// </summary>
  [Obfuscation(Exclude = true)]
  public class ViewModelBase : INotifyPropertyChanged
  {
    /// <summary>
    /// Occurs when a property value changes.
    /// </summary>
    public event PropertyChangedEventHandler PropertyChanged;

    /// <summary>
    /// Raised when a property on this object has a new value.
    /// </summary>
    /// <param name="propertyName">
    /// The name of the property that changed.
    /// </param>
    protected virtual void OnPropertyChanged([CallerMemberName] string propertyName = null)
    {
      // CallerMemberName supplies the calling property's name. The handler is read once, so an
      // unsubscribe just before the call doesn't cause a null reference.
      PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
    }

    /// <summary>
    /// Sets the field and raises PropertyChanged when the value differs; true when it changed.
    /// </summary>
    protected bool SetProperty<T>(ref T field, T value, [CallerMemberName] string propertyName = null)
    {
      if (System.Collections.Generic.EqualityComparer<T>.Default.Equals(field, value))
      {
        return false;
      }
      field = value;
      OnPropertyChanged(propertyName);
      return true;
    }
  }
}
