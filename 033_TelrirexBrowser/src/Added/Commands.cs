using System;
using GartaDex;

namespace Telrirex.Browser.ViewModels
{
    /// <summary>
    /// Command of the drilldown buttons on tables, fields and values.
    /// </summary>
    internal class DrilldownCommand : RelayCommandBase
    {
        public DrilldownCommand(Action execute) : base(execute)
        {
        }

        public DrilldownCommand(Action execute, Predicate<object> canExecute) : base(execute, canExecute)
        {
        }
    }

    /// <summary>
    /// Command of the browser's help button.
    /// </summary>
    internal class HelpCommand : RelayCommandBase
    {
        public HelpCommand(Action execute) : base(execute)
        {
        }
    }

    /// <summary>
    /// An entry of a cube's member list: its place in the list and whether it is selected.
    /// </summary>
    internal interface ISelectableItem
    {
        int Index { get; set; }

        bool IsSelected { get; set; }
    }
}
