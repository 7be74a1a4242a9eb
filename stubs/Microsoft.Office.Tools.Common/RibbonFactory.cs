// Stand-in for the Visual Studio Tools for Office runtime (Microsoft.Office.Tools.Common): the ribbon
// factory the generated Globals class hands to the add-in's ribbon collection.
namespace Microsoft.Office.Tools.Ribbon
{
    public interface RibbonFactory
    {
    }
}
