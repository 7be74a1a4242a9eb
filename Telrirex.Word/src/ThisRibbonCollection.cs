namespace Telrirex.Word
{
    /// <summary>
    /// The add-in's designer ribbons (the part VSTO generates); its ribbon is the XML one, so there
    /// are none.
    /// </summary>
    internal sealed partial class ThisRibbonCollection
    {
        internal ThisRibbonCollection(Microsoft.Office.Tools.Ribbon.RibbonFactory factory)
        {
        }
    }

    internal sealed partial class Globals
    {
        private static ThisRibbonCollection _ThisRibbonCollection;
    }
}
