/*
 * Gives view models property-change notification in two forms: one names the property by
 * expression, and the other also carries the old and new values in
 * DetailedPropertyChangedEventArgs so handlers can see what changed.
 */
using System;
using System.Linq.Expressions;
using System.ComponentModel;

namespace Telrirex.TableUI.ViewModels
{
    [System.Reflection.Obfuscation(Exclude = true)]
    internal class ViewModelBase : INotifyPropertyChanged
    {
        public event PropertyChangedEventHandler PropertyChanged;

        protected void NotifyPropertyChanged<T>(object sender, Expression<Func<T>> propertyExpression)
        {
            PropertyChanged.Notify<T>(sender, propertyExpression);
        }

        protected void NotifyPropertyChanged(object sender, string propertyName, object oldValue, object newValue)
        {
            // With no subscribers nothing is raised; the caller's sender is passed on as given
            // rather than this.
            if (this.PropertyChanged != null)
                this.PropertyChanged(sender, new DetailedPropertyChangedEventArgs(propertyName, oldValue, newValue));
        }
    }

    [System.Reflection.Obfuscation(Exclude = true)]
    internal class DetailedPropertyChangedEventArgs : PropertyChangedEventArgs
    {
        /// <summary>
        /// Private setters keep both values fixed once the constructor sets them.
        /// </summary>
        public object OldValue { get; private set; }

        public object NewValue { get; private set; }

        public DetailedPropertyChangedEventArgs(string propertyName, object oldValue, object newValue) : base(propertyName)
        {
            this.OldValue = oldValue;
            this.NewValue = newValue;
        }
    }
}
