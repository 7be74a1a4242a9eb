namespace Telrirex.TableUI.ViewModels
{
    using System;
    using System.Reflection;

    /// <summary>
    /// Represents an event to be raised when a selected field changes
    /// </summary>
    [Obfuscation(Exclude=true)]
    internal class SelectedFieldChangedEventArgs : EventArgs
    {
        /// <summary>
        /// Gets the field.
        /// </summary>
        public ReportFieldViewModel SelectedField { get; private set; }

        /// <summary>
        /// Initializes a new instance of the <see cref="SelectedFieldChangedEventArgs"/> class.
        /// </summary>
        /// <param name="SelectedField">The selected field.</param>
        public SelectedFieldChangedEventArgs(ReportFieldViewModel SelectedField)
            : this()
        {
            // The selected field may be null when the lookup setter received a non-field value.
            this.SelectedField = SelectedField;
        }

        /// <summary>
        /// Prevents a default instance of the <see cref="SelectedFieldChangedEventArgs"/> class from being created.
        /// </summary>
        private SelectedFieldChangedEventArgs()
        {
        }
    }
}
