using GartaDex;
using GartaDex.Resources;
using System.Collections.Generic;
using System.ComponentModel;

namespace Telrirex.Scheduler.ViewModels
{
    /// <summary>
    /// Provides the <see cref="ViewModelBase">ViewModel</see> for copying a <see cref="TaskViewModel">Task</see>. Although the underlying data for a <see cref="TaskViewModel">Task</see> is 
    /// provided as a <see cref="BatchClass">Batch Class</see> instance, this will be used as a template to create a new  <see cref="BatchClass">Batch Class</see> instance which will be
    /// persisted to a new row in the "BATCH" table. Note that this ViewModel will be used to support the <see cref="CopyTaskViewModel.NewTaskName">name</see> of the new task. All remaining 
    /// properties of the new task will be cloned from the source task.
    /// </summary>
    public class CopyTaskViewModel : ViewModelBase, IDataErrorInfo
    {
        /// <summary>
        /// Initializes a new instance of the CopyTaskViewModel class.
        /// </summary>
        /// <param name="existingTaskNames"/>
        public CopyTaskViewModel(List<string> existingTaskNames)
        {
            ExistingTaskNames = existingTaskNames;
        }

        private string myError;

        /// <summary>
        /// Gets whether the new task can be copied, based where an error report <i>does not</i> exist.
        /// </summary>
        public bool CanCopy => string.IsNullOrEmpty(Error);

        private string myNewTaskName;

        /// <summary>
        /// Gets of sets the name of the new task.
        /// </summary>
        public string NewTaskName
        {
            get { return myNewTaskName; }
            set
            {
                if (myNewTaskName != value)
                {
                    // Whitespace-only or empty input never arms validation, so clearing the field
                    // before any real entry shows no error; once set, ValueChanged stays true for
                    // the life of the instance.
                    if (!ValueChanged && !string.IsNullOrWhiteSpace(value))
                        ValueChanged = true;
                    myNewTaskName = value;
                    OnPropertyChanged(nameof(NewTaskName));
                }
            }
        }

        /// <summary>
        /// Gets the names of the existing tasks. This is used to support <see cref="TaskViewModel.TryValidateTaskName">uniqueness validation</see> of the new task.
        /// </summary>
        private List<string> ExistingTaskNames { get; set; }

        /// <summary>
        /// Gets whether the name of the task has changed, as a result of user action.
        /// </summary>
        private bool ValueChanged { get; set; }

        /// <summary>
        /// Provides a mechanism for forcing validation errors for all of the inputs.
        /// </summary>
        public void Validate()
        {
            ValueChanged = true;
            // An empty property name tells WPF bindings that every property changed, so the
            // indexer is queried again and ValidateNewTaskName runs with ValueChanged now forced
            // true.
            OnPropertyChanged(string.Empty);
        }

        /// <summary>
        /// Checks whether the new task name is valid for copying.
        /// </summary>
        /// <returns>
        /// An error message if the new task name is <i>not</i> valid, or null if the new task name is valid. 
        /// </returns>
        private string ValidateNewTaskName()
        {
            // Until the user has typed a non-blank name or Validate has been called, this returns
            // null, so a fresh dialog shows no error and CanCopy is true even with no name.
            if (ValueChanged && !TaskViewModel.TryValidateTaskName(NewTaskName, ExistingTaskNames, out var errorMessage))
                return errorMessage;

            return null;
        }

        #region IDataErrorInfo Implementation

        /// <summary>
        /// Gets or sets the error report.
        /// </summary>
        public string Error
        {
            get { return myError; }
            set
            {
                if (myError != value)
                {
                    myError = value;
                    OnPropertyChanged(nameof(Error));
                    // CanCopy has no backing field and is derived from Error, so it must be raised
                    // whenever Error changes or bound controls keep a stale value.
                    OnPropertyChanged(nameof(CanCopy));
                }
            }
        }

        /// <summary>
        /// Gets the error report for the specified property. In this case, the error report is set by the <see cref="NewTaskName"/> property's validation. 
        /// </summary>
        /// <param name="propertyName">The name of the property to retrieve the error report for. In this case, the only valid input is <see cref="NewTaskName"/>.</param>
        /// <returns>The error report for the specified property.</returns>
        public string this[string propertyName]
        {
            get
            {
                if (propertyName == nameof(NewTaskName))
                {
                    // Validation happens as a side effect of the binding engine reading this
                    // indexer; setting Error here also raises CanCopy, so the copy action is only
                    // re-enabled after a read for NewTaskName.
                    Error = ValidateNewTaskName();
                    return Error;
                }

                // Any other property name, including null, reports no error and leaves Error
                // untouched.
                return null;
            }
        }

        #endregion


    }
}
