/*
 * Wraps one editable setting value for binding. Setting Value first raises ValueChanging, whose
 * handlers may replace the value, and then stores the possibly replaced value and raises
 * PropertyChanged. IsShared is a separate flag with its own change notification.
 */
using System;
using System.Reflection;
using GartaDex;

namespace Telrirex.DataSourceSettings.ViewModels
{
    [Obfuscation(Exclude = true)]
    internal class SettingViewModel<T> : ViewModelBase
    {
        public T Value
        {
            get => myValue;
            set
            {
                // Compares with Equals, not by reference. When the current value is null, every
                // assignment goes through, even another null. An int starts at 0 rather than null,
                // so assigning 0 to a new SettingViewModel<int> raises nothing.
                if (myValue == null || !myValue.Equals(value))
                {
                    var e = new ValueChangingEventArgs<T>(value);
                    OnValueChanging(e);
                    // Stores e.Value rather than value, so a handler can change what is kept.
                    myValue = e.Value;
                    OnPropertyChanged();
                }
            }
        }

        public bool IsShared
        {
            get => myIsShared;
            set
            {
                if (myIsShared != value)
                {
                    myIsShared = value;
                    OnPropertyChanged();
                }
            }
        }

        public event EventHandler<ValueChangingEventArgs<T>> ValueChanging;


        protected virtual void OnValueChanging(ValueChangingEventArgs<T> e)
        {
            ValueChanging?.Invoke(this, e);
        }


        private T myValue;
        private bool myIsShared;
    }

    /// <summary>
    /// Value has a public setter so that ValueChanging handlers can replace the value that gets
    /// stored.
    /// </summary>
    internal class ValueChangingEventArgs<T> : EventArgs
    {
        public T Value { get; set; }


        public ValueChangingEventArgs(T value) : this()
        {
            Value = value;
        }


        private ValueChangingEventArgs() { }
    }
}
