using System;

namespace GartaDex
{
    /// <summary>
    /// A command whose dependency is defined by a predicate function.
    /// </summary>
    public class Command : RelayCommandBase
    {
        #region Constructors

        /// <summary>
        /// Initializes a new instance of the <see cref="Command" /> class.
        /// </summary>
        /// <param name="execute">
        /// The execution function.
        /// </param>
        public Command(Action execute) : base(execute) { }

        /// <summary>
        /// Initializes a new instance of the <see cref="Command" /> class.
        /// </summary>
        /// <param Name="execute">
        /// The execution function.
        /// </param>
        public Command(Action<object> execute) : base(execute) { }

        /// <summary>
        /// Initializes a new instance of the <see cref="Command" /> class.
        /// </summary>
        /// <param Name="execute">
        /// The execution function.
        /// </param>
        /// <param Name="canExecute">
        /// The canExecute function.
        /// </param>
        public Command(Action execute, Predicate<object> canExecute) : base(execute, canExecute) { }

        /// <summary>
        /// Initializes a new instance of the <see cref="Command" /> class.
        /// </summary>
        /// <param Name="execute">
        /// The execution function.
        /// </param>
        /// <param Name="canExecute">
        /// The canExecute function.
        /// </param>
        public Command(Action<object> execute, Predicate<object> canExecute) : base(execute, canExecute) { }

        #endregion
    }
}
