/*
 * A relay command that runs the action it is given when executed; Execute only delegates to the
 * base class.
 */
using System;
using GartaDex;

namespace Telrirex.Browser.ViewModels.Nav
{
    class NavHelpCommand : RelayCommandBase
    {
        public NavHelpCommand(Action<object> execute) : base(execute)
        {
        }

        public override void Execute(object parameter)
        {
            base.Execute(parameter);
        }
    }
}
