using System;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using System.Linq;
using GartaDex;
using Office = Microsoft.Office.Core;

namespace Telrirex.Word
{
    using Word = Microsoft.Office.Interop.Word;

    /// <summary>
    /// The add-in Word loads (its VSTO-generated part is not among the sources). The ribbon offers
    /// the ranges and charts that the Excel side lists in the Word export settings; choosing one puts
    /// a locked content control for it at the selection, which the export later fills with the range
    /// (found by title) or the chart (found by tag, replacing the placeholder picture). The task pane
    /// attaches an XML file to the document and puts content controls bound to its elements there.
    /// </summary>
    public sealed partial class ThisAddIn
    {
        /// <summary>
        /// Width of a chart's placeholder picture in pixels (6 inches at 96 dpi); its height follows
        /// the chart's height proportion.
        /// </summary>
        private const int ChartPlaceholderWidth = 576;

        /// <summary>
        /// Word starts the add-in with the runtime's factory, which makes its task panes.
        /// </summary>
        public ThisAddIn(Word.Application application, Microsoft.Office.Tools.Word.ApplicationFactory factory)
        {
            this.Application = application;
            Globals.ThisAddIn = this;
            Globals.Factory = factory;
            this.WordHost = new WordApplication(application);
            this.WordHost.DocumentChange += this.WordHost_DocumentChange;
            this.CustomTaskPanes = factory.CreateCustomTaskPaneCollection(null, null, "CustomTaskPanes", "CustomTaskPanes", this);
            this.TaskPaneControl = new TaskPaneControl();
            this.TaskPaneControl.InsertContent += this.TaskPaneControl_InsertContent;
            this.TaskPaneControl.XmlPartUpdated += this.TaskPaneControl_XmlPartUpdated;
            this.CustomTaskPanes.Add(this.TaskPaneControl, ProductManager.Instance.Edition).Visible = true;
        }

        internal Word.Application Application { get; }

        internal Microsoft.Office.Tools.CustomTaskPaneCollection CustomTaskPanes { get; }

        private WordApplication WordHost { get; }

        private TaskPaneControl TaskPaneControl { get; }

        private Ribbon Ribbon { get; set; }

        /// <summary>
        /// Office asks for the ribbon once, before any document opens.
        /// </summary>
        public Office.IRibbonExtensibility CreateRibbonExtensibilityObject()
        {
            return this.Ribbon = new Ribbon(null, null);
        }

        internal void InsertRange(string rangeName)
        {
            using (JetDocument document = this.WordHost.ActiveDocument)
            using (JetContentControl control = document.AddContentControl())
            {
                control.Title = rangeName;
                control.Tag = WordUtility.WordTags.JetTag + " " + rangeName;
                control.SetPlaceholderText(rangeName);
                Lock(control);
            }
        }

        /// <summary>
        /// The tag is the ribbon button's: name, height proportion and unique name joined by "∞".
        /// The placeholder picture carries the chart's JetPicture tag as its alternative text.
        /// </summary>
        internal void InsertChart(string tag)
        {
            string[] chart = tag.Split('∞');
            string uniqueName = chart[2];
            string pictureFile = Path.Combine(Path.GetTempPath(), Path.GetRandomFileName() + ".png");
            using (Bitmap placeholder = new Bitmap(ChartPlaceholderWidth, (int)Math.Round(ChartPlaceholderWidth * double.Parse(chart[1]))))
            using (Graphics graphics = Graphics.FromImage(placeholder))
            {
                graphics.Clear(Color.WhiteSmoke);
                graphics.DrawRectangle(Pens.Gray, 0, 0, placeholder.Width - 1, placeholder.Height - 1);
                placeholder.Save(pictureFile, ImageFormat.Png);
            }

            try
            {
                using (JetDocument document = this.WordHost.ActiveDocument)
                using (JetContentControl control = document.AddContentControl())
                {
                    control.Title = chart[0];
                    control.Tag = WordUtility.WordTags.JetTag + " " + uniqueName;
                    using (JetRange range = control.Range)
                    {
                        range.AddPicture(pictureFile, WordUtility.WordTags.PictureTag + " " + uniqueName);
                    }

                    Lock(control);
                }
            }
            finally
            {
                File.Delete(pictureFile);
            }
        }

        /// <summary>
        /// The XML the pane read is attached to the active document and its elements shown in the pane.
        /// </summary>
        private void TaskPaneControl_XmlPartUpdated(object sender, XmlPartUpdatedEventArgs e)
        {
            using (JetDocument document = this.WordHost.ActiveDocument)
            {
                this.TaskPaneControl.LoadPart(new Core.NavXmlPart(document.AddXmlPart(e.CustomXmlPart)));
            }
        }

        /// <summary>
        /// Puts a content control bound to the element at the selection: its text, its picture, or a
        /// section that repeats for each element of its name.
        /// </summary>
        private void TaskPaneControl_InsertContent(object sender, InsertContentEventArgs e)
        {
            var type = e.ContentType == ContentType.Text ? Word.WdContentControlType.wdContentControlText
                : e.ContentType == ContentType.Picture ? Word.WdContentControlType.wdContentControlPicture
                : Word.WdContentControlType.wdContentControlRepeatingSection;
            string xpath = e.ContentType == ContentType.Repeater ? e.Element.XPath.Substring(0, e.Element.XPath.LastIndexOf('[')) : e.Element.XPath;
            using (JetDocument document = this.WordHost.ActiveDocument)
            using (JetContentControl control = document.AddContentControl(type))
            {
                control.Title = e.Element.DisplayName;
                control.SetXmlMapping(xpath, this.TaskPaneControl.Part.CustomXml);
            }
        }

        /// <summary>
        /// The export unlocks the control before filling it.
        /// </summary>
        private static void Lock(JetContentControl control)
        {
            control.LockContent = true;
            control.LockControl = true;
        }

        /// <summary>
        /// Shows the Telrirex tab with the ranges and charts of the export settings the Excel side
        /// wrote; with no document open or no settings the tab is hidden.
        /// </summary>
        private void WordHost_DocumentChange(object sender, EventArgs e)
        {
            if (this.WordHost.DocumentCount == 0 || !File.Exists(WordUtility.WordExportSettingsFilePath))
            {
                this.Ribbon.Invalidate(false);
                return;
            }

            DataExportSettings settings = DataExportSettings.Load(File.ReadAllText(WordUtility.WordExportSettingsFilePath));
            this.Ribbon.Invalidate(settings.NamedRangeNames.ToArray(), settings.SerializedCharts.ToArray());
        }
    }

    internal sealed partial class Globals
    {
        private static ThisAddIn _ThisAddIn;
    }
}
