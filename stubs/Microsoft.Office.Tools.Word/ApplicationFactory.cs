// Stand-in for the Visual Studio Tools for Office runtime for Word (Microsoft.Office.Tools.Word): the
// factory VSTO gives a Word add-in, with only the members the generated Globals class and the add-in's
// start call.
using Microsoft.Office.Tools.Ribbon;

namespace Microsoft.Office.Tools.Word
{
    public interface ApplicationFactory : Factory
    {
        RibbonFactory GetRibbonFactory();
    }
}
