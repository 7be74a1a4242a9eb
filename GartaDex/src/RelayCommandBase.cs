using System;
using System.Windows.Input;


namespace GartaDex
{
    /// <summary>
    /// A base class for a command class that allows the delegation of a command to pre-defined methods.
    /// Note: CanExecuteChanged subscribes to CommandManager.RequerySuggested.
    ///       If you want to raise CanExecuteChanged please call CommandManager.InvalidateRequerySuggested();
    /// </summary>
    public abstract class RelayCommandBase : ICommand
    {
        #region Initialization

        #region Properties

        private Action<object> ExecuteCommand { get; }
        private Predicate<object> CanExecuteCommand { get; }

        #endregion

        protected RelayCommandBase(Action execute)
            : this(execute, null)
        {
        }

        /// <summary>
        /// The parameter passed by the binding is discarded before execute runs.
        /// </summary>
        protected RelayCommandBase(Action execute, Predicate<object> canExecute)
            : this(param => execute(), canExecute)
        {
        }

        protected RelayCommandBase(Action<object> execute)
            : this(execute, null)
        {

        }

        protected RelayCommandBase(Action<object> execute, Predicate<object> canExecute)
        {
            this.ExecuteCommand = execute ?? throw new ArgumentNullException(nameof(execute));
            // A null predicate means the command can always execute.
            this.CanExecuteCommand = canExecute;
        }

        #endregion

        #region ICommand Members

        /// <summary>
        /// Describes whether or not the Execute function can
        /// be invoked.
        /// </summary>
        /// <param name="parameter">A parameter passed to the command.</param>
        /// <returns>Whether or not the Execute command can be invoked.</returns>
        public virtual bool CanExecute(object parameter)
        {
            return CanExecuteCommand == null || CanExecuteCommand(parameter);
        }

        /// <summary>
        /// Fires when the system determines the CanExecute
        /// value has changed.
        /// 
        /// Invoking this event is done by calling:
        /// CommandManager.InvalidateRequerySuggested();
        /// </summary>
        public virtual event EventHandler CanExecuteChanged
        {
            // CommandManager holds these handlers weakly, so a subscriber must keep its own
            // reference to the delegate or it may be collected.
            add { CommandManager.RequerySuggested += value; }
            remove { CommandManager.RequerySuggested -= value; }
        }


        /// <summary>
        /// Invoked when the command is bound to a button or other
        /// UI component that can call it.
        /// </summary>
        /// <param name="parameter">A parameter passed to the command.</param>
        public virtual void Execute(object parameter)
        {
            ExecuteCommand(parameter);
        }

        #endregion
    }
}
