// Stand-in for the Visual Studio Tools for Office runtime (Microsoft.Office.Tools.Common): the task pane
// collection the runtime's factory gives an add-in, with only the members the Word add-in calls. The
// host (Word with the runtime) implements them.
using System;
using System.Windows.Forms;

namespace Microsoft.Office.Tools
{
    public interface Factory
    {
        CustomTaskPaneCollection CreateCustomTaskPaneCollection(IServiceProvider serviceProvider, object hostItemProvider, string primaryCookie, string identifier, object containerComponent);
    }

    public interface CustomTaskPaneCollection
    {
        CustomTaskPane Add(UserControl control, string title);
    }

    public interface CustomTaskPane
    {
        bool Visible { get; set; }
    }
}
