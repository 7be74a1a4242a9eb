/*
 * Code-behind for a user control that only loads its markup-defined content.
 */
using System.Windows.Controls;

namespace Telrirex.DataSourceSettings.Views;

public partial class SynapseWithFandSCAdvancedView : UserControl
{
    public SynapseWithFandSCAdvancedView()
    {
        InitializeComponent();
    }
}
