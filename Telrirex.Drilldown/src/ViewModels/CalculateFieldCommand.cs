/*
 * Wraps an execute action and a can-execute predicate by handing both to RelayCommandBase.
 */
using System;
using GartaDex;

namespace Telrirex.Drilldown.ViewModels {
	internal class CalculateFieldCommand : RelayCommandBase {
		public CalculateFieldCommand(Action<object> execute, Predicate<object> canExecute) : base(execute, canExecute) { }
	}
}
