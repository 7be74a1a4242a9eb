/*
 * Wraps an action delegate and an optional predicate as an ICommand: Execute runs the action with
 * the given parameter, CanExecute asks the predicate, and replacing the predicate raises
 * CanExecuteChanged so listeners can re-query.
 */
using System;
using System.Windows.Input;
using System.Reflection;

namespace Telrirex.TableUI
{
	[Obfuscation(Exclude = true)]
    class Command : ICommand
    {
        Predicate<object> CanExecuteAction
        {
            get => myCanExecuteAction;
            set
            {
                // The event fires only when a different predicate is assigned, so setting the same
                // one again stays silent.
                if( myCanExecuteAction != value )
                {
                    myCanExecuteAction = value;
                    OnCanExecuteChanged();
                }
            }
        }
        Action<object> Action { get; set; }
        
        Predicate<object> myCanExecuteAction;

        public Command(Action<object> action)
            : this( action, null)
        {
        }

        public Command(Action<object> action, Predicate<object> canExecute)
        {
            CanExecuteAction = canExecute;
            // A null action throws ArgumentNullException.
            Action = action ?? throw new ArgumentNullException(nameof(action));
        }

        public bool CanExecute(object parameter)
        {
            // A null predicate means the command is always executable.
            return CanExecuteAction == null || CanExecuteAction(parameter);
        }

        public event EventHandler CanExecuteChanged;
        public void Execute(object parameter)
        {
            Action?.Invoke(parameter);
        }
        public virtual void OnCanExecuteChanged()
        {
            CanExecuteChanged?.Invoke(this, EventArgs.Empty );
        }

    }
}
