// Stand-in for Fluent.Ribbon (assembly Fluent, XML namespace urn:fluent-ribbon), which NuGet does not serve.
// Plain WPF controls under the Fluent names that the callers use; no ribbon look or behaviour.
using System.Windows.Controls;
using System.Windows.Markup;

[assembly: XmlnsDefinition("urn:fluent-ribbon", "Fluent")]

namespace Fluent
{
    public class Ribbon : ItemsControl { }

    public class RibbonTabItem : HeaderedItemsControl { }

    public class RibbonGroupBox : HeaderedItemsControl { }

    public class DropDownButton : HeaderedItemsControl { }

    public class MenuItem : System.Windows.Controls.MenuItem { }

    public class Button : System.Windows.Controls.Button { }

    public class Gallery : ListBox { }
}
