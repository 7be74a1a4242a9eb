namespace Telrirex.TableUI.ViewModels
{
    using System;
    using System.ComponentModel;
    using System.Linq.Expressions;
    using System.Reflection;

    /// <summary>
    /// Defines a PropertyChangedEventHandler extensions methods.
    /// </summary>
    [Obfuscation(Exclude=true)]
    public static class PropertyChangedEventHandlerExtensions
    {
        /// <summary>
        /// Notifies the observers of changes.
        /// </summary>
        /// <typeparam name="T">The type of the property expression.</typeparam>
        /// <param name="handler">The PropertyChangedEventHandler handler.</param>
        /// <param name="sender">The IViewModelBase base instance.</param>
        /// <param name="propertyExpression">The property expression.</param>
        public static void Notify<T>(this PropertyChangedEventHandler handler, object sender, Expression<Func<T>> propertyExpression)
        {
            if (propertyExpression == null) throw new ArgumentNullException(nameof(propertyExpression));

            // Only a direct member access such as () => Name is accepted; converted or method
            // expressions throw.
            var memberExpression = propertyExpression.Body as MemberExpression;
            if (memberExpression == null)
            {
                throw new ArgumentException("The propertyExpression argument should be a MemberExpression.");
            }

            // The expression is validated before the null-handler check, so a bad expression
            // throws even when nobody is listening.
            if (handler != null)
            {
                handler(sender, new PropertyChangedEventArgs(memberExpression.Member.Name));
            }
        }
    }
}
