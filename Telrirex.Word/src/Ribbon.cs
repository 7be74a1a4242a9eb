/*
 * Supplies Word with the ribbon XML read from an embedded resource and answers the callbacks that
 * XML names, building two dynamic menus from the stored range names and chart descriptions.
 * Ribbon_Load stores the IRibbonUI handle that both Invalidate overloads use, so Word must have
 * loaded the ribbon before either overload is called. Invalidate replaces the stored lists or
 * visibility flag, then makes Word query the callbacks again, which rebuilds the menu XML through
 * the helper methods. A menu button click passes that button's tag to Globals.ThisAddIn, which
 * inserts the named range or the described chart.
 */
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Reflection;
using System.Runtime.InteropServices;
using System.Security;
using System.Text;
using Office = Microsoft.Office.Core;
using stdole;
using GartaDex;
using GartaDex.Resources;

namespace Telrirex.Word
{
    /// <summary>
    /// The Jet Office Add-In Ribbon for Word
    /// </summary>
    [ComVisible(true)]
    [System.Reflection.Obfuscation(Exclude = true)]
    public class Ribbon : Office.IRibbonExtensibility
    {
        /// <summary>
        /// Compared with IRibbonControl.Id in the label, tooltip, supertip and image callbacks. A
        /// control whose Id matches neither gets null from those callbacks.
        /// </summary>
        private const string InsertRangeMenuId = "InsertRangeMenu";
        private const string InsertChartMenuId = "InsertChartMenu";
        /// <summary>
        /// Embedded PNG resource names that JetRibbonMenu_GetImage loads as bitmaps for the two
        /// menus.
        /// </summary>
        private const string RangeButtonImageResource = "Jet.Word.Resources.insert-data-range@64.png";
        private const string ChartButtonImageResource = "Jet.Word.Resources.insert-chart@64.png";

        #region Properties

        private Office.IRibbonUI RibbonUI
        {
            get;
            set;
        }

        private string[] RangeNames
        {
            get;
            set;
        }

        private ChartInfo[] ChartInfos
        {
            get;
            set;
        }

        /// <summary>
        /// Read by JetAddInTab_GetVisible. It starts false, so the tab stays hidden until an
        /// Invalidate call sets it.
        /// </summary>
        private bool IsJetRibbonVisible
        {
            get;
            set;
        }

        #endregion //Properties

        #region Ctor.

        public Ribbon(string[] rangeNames, ChartInfo[] chartInfos)
        {
            // Null is replaced with an empty array so the menu builders can read Length safely; an
            // empty array produces a single disabled placeholder button.
            this.RangeNames = rangeNames ?? new string[0];
            this.ChartInfos = chartInfos ?? new ChartInfo[0];
            this.IsJetRibbonVisible = false;
        }

        #endregion

        #region Public Methods

        public void Invalidate(string[] ranges, ChartInfo[] chartInfos)
        {
            this.RangeNames = ranges ?? new string[0];
            this.ChartInfos = chartInfos ?? new ChartInfo[0];
            // This overload always shows the tab, because it is used when new lists are supplied.
            this.IsJetRibbonVisible = true;
            // RibbonUI is assigned only in Ribbon_Load. Invalidating makes Word call the get
            // callbacks again, including both getContent callbacks, so the menus pick up the new
            // arrays.
            this.RibbonUI.Invalidate();
        }

        public void Invalidate(bool isRibbonVisible)
        {
            this.IsJetRibbonVisible = isRibbonVisible;
            this.RibbonUI.Invalidate();
        }

        #endregion

        #region IRibbonExtensibility Members

        /// <summary>
        /// The ribbonID is ignored, so every ribbon gets the same XML. GetResourceText returns null
        /// when no resource name matches.
        /// </summary>
        public string GetCustomUI(string ribbonID)
        {
            return GetResourceText("Jet.Word.Ribbon.xml");
        }

        #endregion

        #region Ribbon Callbacks

        public void Ribbon_Load(Office.IRibbonUI ribbonUI)
        {
            this.RibbonUI = ribbonUI;
        }

        public string JetAddInTab_GetLabel(Office.IRibbonControl control)
        {
            return "BelroTia";
        }

        public bool JetAddInTab_GetVisible(Office.IRibbonControl control)
        {
            return this.IsJetRibbonVisible;
        }

        public string InsertMenu_GetLabel(Office.IRibbonControl control)
        {
            if (control.Id == InsertRangeMenuId)
            {
                return StringResources.InsertRangeCaption;
            }
            if (control.Id == InsertChartMenuId)
            {
                return StringResources.InsertChartCaption;
            }
            return null;
        }

        /// <summary>
        /// The onAction string is written into each button's XML, so it must match the name of a
        /// public callback method on this class.
        /// </summary>
        public string InsertRangeMenu_GetContent(Office.IRibbonControl control)
        {
            return GetRangeMenuItemContent(RangeNames, "InsertRangeButton_OnAction");
        }

        public string InsertChartMenu_GetContent(Office.IRibbonControl control)
        {
            return GetChartMenuItemContent(ChartInfos, "InsertChartButton_OnAction");
        }

        public IPictureDisp JetRibbonMenu_GetImage(Office.IRibbonControl control)
        {
            string resourceName = null;
            if (control.Id == InsertRangeMenuId)
            {
                resourceName = RangeButtonImageResource;
            }
            else if (control.Id == InsertChartMenuId)
            {
                resourceName = ChartButtonImageResource;
            }

            if (string.IsNullOrWhiteSpace(resourceName))
            {
                return null;
            }

            // The embedded PNG is loaded as a Bitmap and converted through WinApi into an OLE
            // IPictureDisp, which is the picture type this image callback hands back to Office.
            Bitmap button1image = new Bitmap(Assembly.GetExecutingAssembly().GetManifestResourceStream(resourceName));
            WinApi.PictDesc attributes = new WinApi.PictDesc(button1image);
            System.Guid pDispIID = WinApi.IPictureDispGuid;

            return WinApi.OleCreatePictureIndirect(attributes, ref pDispIID, true);
        }

        public void InsertRangeButton_OnAction(Office.IRibbonControl control)
        {
            // Office parses the menu XML, so Tag returns the unescaped range name. For example, a
            // range named A&B is written as A&amp;B and comes back as A&B.
            Globals.ThisAddIn.InsertRange(control.Tag);
        }

        public void InsertChartButton_OnAction(Office.IRibbonControl control)
        {
            // The tag packs three fields separated by ∞. For example, Name "Sales",
            // HeightProportion 0.75 and UniqueName u1 arrive as "Sales∞0.75∞u1".
            Globals.ThisAddIn.InsertChart(control.Tag);
        }

        public string InsertMenu_GetSupertip(Office.IRibbonControl control)
        {
            if (control.Id == InsertRangeMenuId)
            {
                return StringResources.InsertRangeMenuSupertip;
            }
            if (control.Id == InsertChartMenuId)
            {
                return StringResources.InsertChartMenuSupertip;
            }

            return null;
        }

        public string InsertMenu_GetTooltip(Office.IRibbonControl control)
        {
            if (control.Id == InsertRangeMenuId)
            {
                return StringResources.InsertRangeMenuTooltip;
            }
            if (control.Id == InsertChartMenuId)
            {
                return StringResources.InsertChartMenuTooltip;
            }

            return null;
        }

        #endregion

        #region Helpers

        private string GetRangeMenuItemContent(string[] items, string onAction)
        {
            // Button ids come from the array index (Insert0, Insert1, ...), so they stay unique
            // within the menu. The empty case reuses Insert0 for its placeholder.
            StringBuilder content = new StringBuilder("<menu xmlns=\"http://schemas.microsoft.com/office/2006/01/customui\">");

            if (items.Length > 0)
            {
                for (int i = 0; i < items.Length; i++)
                {
                    // Escape turns <, >, &, quotes and apostrophes into entities, so a name cannot
                    // break the attribute quoting or the XML.
                    string item = SecurityElement.Escape(items[i]);

                    content.Append(
                        string.Format("<button id=\"Insert{0}\" tag=\"{1}\" label=\"{2}\" onAction=\"{3}\"/>",
                            i, item, item, onAction)
                    );
                }
            }
            else
            {
                string noRanges = SecurityElement.Escape(StringResources.NoRangesDefinedCaption);
                // The placeholder is disabled and has no onAction, so it only shows the caption
                // and never triggers an insert.
                content.Append("<button id=\"Insert0\" enabled=\"false\" tag=\"" + noRanges + "\" label=\"" + noRanges + "\" />");
            }

            content.Append("</menu>");
            return content.ToString();
        }

        private string GetChartMenuItemContent(ChartInfo[] chartInfos, string onAction)
        {
            StringBuilder content = new StringBuilder("<menu xmlns=\"http://schemas.microsoft.com/office/2006/01/customui\">");

            if (chartInfos.Length > 0)
            {
                for (int i = 0; i < chartInfos.Length; i++)
                {
                    string name = SecurityElement.Escape(chartInfos[i].Name);
                    string heightProportion = SecurityElement.Escape(chartInfos[i].HeightProportion.ToString());
                    string uniqueName = SecurityElement.Escape(chartInfos[i].UniqueName.ToString());
                    // The label shows only the name, while the tag carries all three values for
                    // InsertChart to split on the ∞ separator.
                    string tag = name + "∞" + heightProportion + "∞" + uniqueName;

                    content.Append(
                        string.Format("<button id=\"InsertChart{0}\" tag=\"{1}\" label=\"{2}\" onAction=\"{3}\"/>",
                        i, tag, name, onAction)
                    );
                }
            }
            else
            {
                string noCharts = SecurityElement.Escape(StringResources.NoChartsFoundCaption);
                content.Append("<button id=\"InsertChart0\" enabled=\"false\" tag=\"" + noCharts + "\" label=\"" + noCharts + "\" />");
            }

            content.Append("</menu>");
            return content.ToString();
        }

        private string GetResourceText(string resourceName)
        {
            Assembly asm = Assembly.GetExecutingAssembly();
            string[] resourceNames = asm.GetManifestResourceNames();
            for (int i = 0; i < resourceNames.Length; ++i)
            {
                // Manifest names are matched ordinally, ignoring case, and the first match is read
                // to the end as text.
                if (string.Compare(resourceName, resourceNames[i], System.StringComparison.OrdinalIgnoreCase) == 0)
                {
                    using (StreamReader resourceReader = new StreamReader(asm.GetManifestResourceStream(resourceNames[i])))
                    {
                        if (resourceReader != null)
                        {
                            return resourceReader.ReadToEnd();
                        }
                    }
                }
            }
            return null;
        }

        #endregion
    }
}
