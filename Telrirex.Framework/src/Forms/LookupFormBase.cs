using System.Windows.Forms;

namespace Telrirex.Framework.Forms
{
    /// <summary>
    /// Base of the lookup dialogs: a details list of the values to pick from, which the derived
    /// form places in its layout, and the value the dialog returns.
    /// </summary>
    internal abstract class LookupFormBase : Form
    {
        protected LookupFormBase()
        {
            ValuesListView = new ListView
            {
                Name = "ValuesListView",
                View = View.Details,
                FullRowSelect = true,
                HideSelection = false,
                HeaderStyle = ColumnHeaderStyle.None
            };
            ValuesListView.Columns.Add(string.Empty, -2);
        }

        /// <summary>
        /// The value the user chose, read after the dialog closes with OK.
        /// </summary>
        public abstract string Value { get; }

        protected ListView ValuesListView { get; }
    }
}
