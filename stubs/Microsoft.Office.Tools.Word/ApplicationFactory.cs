// Stand-in for the Visual Studio Tools for Office runtime for Word (Microsoft.Office.Tools.Word): the
// factory VSTO gives a Word add-in, with only the member the generated Globals class calls.
using Microsoft.Office.Tools.Ribbon;

namespace Microsoft.Office.Tools.Word
{
    public interface ApplicationFactory
    {
        RibbonFactory GetRibbonFactory();
    }
}
