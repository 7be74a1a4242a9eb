/*
 * Dialog for editing an email subject and body, where either one can be a named range picked from
 * a list. The constructor stores the incoming values and fills both range lists. Load pushes the
 * values into the controls, and FormClosing reads them back into EmailSubject and EmailBody.
 * FormClosing runs on every close, Cancel included, so after the dialog closes the properties hold
 * whatever the controls showed. Double quotes in a typed body are stored as &quot; and turned back
 * into quotes when shown.
 */
using System;
using System.Windows.Forms;

namespace Telrirex.Scheduler.Forms
{
    public partial class EmailForm : Form
    {
		public string EmailBody { get; private set; }
		public string EmailSubject { get; private set; }
		/// <summary>
		/// Passing null for reportNamedRanges leaves only the typed body usable. An empty
		/// collection leaves the range controls enabled, but with nothing in them.
		/// </summary>
		public EmailForm(string emailSubject, string emailBody, ComboBox.ObjectCollection reportNamedRanges)
		{
			InitializeComponent();

			EmailSubject = emailSubject;
			EmailBody = emailBody;

			InitializedNamedRangeControls(reportNamedRanges);
		}

		private void InitializedNamedRangeControls(ComboBox.ObjectCollection reportNamedRanges)
		{
			if(reportNamedRanges != null)
			{
				foreach(object namedRange in reportNamedRanges)
				{
					SubjectRangeComboBox.Items.Add(namedRange);
					BodyRangeComboBox.Items.Add(namedRange);
					// This is reassigned on every pass, so after the loop the first range is
					// selected whenever at least one was added.
					BodyRangeComboBox.SelectedIndex = 0;
				}
			}
			else
			{
				BodyFromRangeOption.Enabled = false;
				BodyRangeComboBox.Enabled = false;
			}
		}

		/// <summary>
		/// For example, He said "hi" becomes He said &amp;quot;hi&amp;quot;. Null or empty input is
		/// returned unchanged, and AddQuotes reverses the replacement.
		/// </summary>
		private string RemoveQuotes(string original)
        {
            return (string.IsNullOrEmpty(original)) 
                ? original 
                : original.Replace("\"", "&quot;");
        }

		private string AddQuotes(string original)
        {
            return (string.IsNullOrEmpty(original)) 
                ? original 
                : original.Replace("&quot;", "\"");
        }

        private void LoadEmailBody()
        {
            if ( !string.IsNullOrEmpty(EmailBody) )
            {
                // If the email body is one of our named ranges, check that radio
                // button and select the named range in the combobox. Otherwise,
                // put the custom email body into the body textbox.
                if ( ( BodyRangeComboBox.Items.Count > 0 ) && 
                     ( EmailBody.Length < 256 ) && 
                     ( BodyRangeComboBox.Items.Contains(EmailBody) ) )
                {
                    // The body counts as a range only when it is shorter than 256 characters and
                    // equals a list item. Checking the box fires its CheckedChanged handler, which
                    // enables the list and disables the textbox.
                    BodyRangeComboBox.SelectedItem = EmailBody;
                    BodyFromRangeOption.Checked = true;
                }
                else
                {
                    BodyTextBox.Text = AddQuotes(EmailBody);
                    // Unchecking a box that is already unchecked raises no event, so the list is
                    // disabled here directly.
                    BodyRangeComboBox.Enabled = false;
                    BodyFromRangeOption.Checked = false;
                }
            }
            else
            {
                BodyRangeComboBox.Enabled = false;
                BodyFromRangeOption.Checked = false;
            }
        }

		private void SaveEmailBody()
		{
			// When nothing is selected, Convert.ToString turns the null item into an empty string.
			EmailBody = BodyFromRangeOption.Checked 
				? Convert.ToString(BodyRangeComboBox.SelectedItem) 
				: RemoveQuotes(BodyTextBox.Text);
		}

		private void EmailForm_Load(object sender, EventArgs e)
		{
			LoadEmailBody();

			SubjectRangeComboBox.Text = EmailSubject;
		}

		private void EmailForm_FormClosing(object sender, FormClosingEventArgs e)
		{
			SaveEmailBody();

			EmailSubject = SubjectRangeComboBox.Text;
		}

		private void OkButton_Click(object sender, EventArgs e)
		{
			Close();
		}

		private void MessageFromRangeOption_CheckedChanged(object sender, EventArgs e)
		{
			BodyRangeComboBox.Enabled = BodyFromRangeOption.Checked;
			BodyTextBox.Enabled = !BodyFromRangeOption.Checked;
		}
	}
}
