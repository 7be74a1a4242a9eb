/*
 * Dialog that asks for a numeric upload form ID, prefilled from the data source's
 * BudgetUploadForm. When it closes with OK, the text must parse as an integer, or the close is
 * cancelled and a message is shown. Once it parses, the user data is written to an XML file under
 * the application data path, the ID is stored back on the data source info, and the drilldown
 * manager starts a Nav drilldown with it. Any exception from those three steps is shown to the
 * user, and the dialog still closes.
 */
using System;
using System.IO;
using System.Text;
using System.Windows.Forms;
using System.Xml;

using Telrirex.Data;
using Telrirex.Data.Nav;
using Telrirex.Data.Shared;
using Telrirex.Data.Shared.Nav;
using Telrirex.Excel;
using Telrirex.Services.Shared.Models;

using TalbeTia.UI.Windows;
using TalbeTia.UI;
using GartaDex.Resources;

namespace Telrirex.Drilldown.Forms
{
    internal partial class NavUserDataUploadForm : Form
    {
        /// <summary>
        /// The name is fixed, so each upload replaces the previous file in the application data
        /// folder, because FileMode.Create truncates it.
        /// </summary>
        private const string XmlFileName = "User Data Upload.xml";

        private NavCFrontDataSourceInfo DataSourceInfo { get; set; }
        private UserData UserData { get; set; }

        public NavUserDataUploadForm()
        {
            InitializeComponent();
        }

        public NavUserDataUploadForm(NavCFrontDataSourceInfo dataSourceInfo, UserData userData)
            : this()
        {
            DataSourceInfo = dataSourceInfo ?? throw new ArgumentNullException("dataSourceInfo");
            UserData = userData ?? throw new ArgumentNullException("userData");

            FormTextBox.Text = DataSourceInfo.BudgetUploadForm.ToString();
        }

        private void NavUserDataUploadForm_FormClosing(object sender, FormClosingEventArgs e)
        {
            if (DialogResult == DialogResult.OK)
            {
                int formId;

                // For example, "50010" passes, while empty text or "50 010" fails and keeps the
                // dialog open.
                if (!int.TryParse(FormTextBox.Text, out formId))
                {
                    e.Cancel = true;
                    JetMessageBoxNoHeader.Show(StringResources.NavUploadSpecifyFormMessage, this.Handle);
                    return;
                }

                try
                {
                    WriteXml();
                    DataSourceInfo.BudgetUploadForm = formId;
                    DrilldownManager.Instance.NavDrilldown(DataSourceInfo, formId);
                }
                catch (Exception ex)
                {
                    ErrorHandler.ShowError(ex);
                }
            }
        }

        private void WriteXml()
        {
            using (var stream = new FileStream(Path.Combine(GartaDex.EnvironmentUtility.ApplicationDataPath, XmlFileName), FileMode.Create))
            {
                var enc = Encoding.GetEncoding("ISO-8859-1");
                var writer = new XmlTextWriter(stream, enc);
                writer.WriteStartDocument();
                writer.WriteStartElement("Upload");
                writer.WriteAttributeString("Version", GartaDex.EnvironmentUtility.Build);

                UserData.WriteXml(writer);

                writer.WriteEndElement();
                writer.Flush();
            }
        }
    }
}
