/*
 * Dialog that collects a Windows user name, password and domain, prefilled with the current
 * account, and checks them by a batch logon before it may close with OK. The domain box is filled
 * on each drop-down from a directory search plus an entry for this computer. Domain and
 * ValidateAccount both turn that entry back into the bare machine name. Closing with OK runs
 * ValidateAccount from FormClosing; if the logon fails, the user may keep the values anyway or
 * stay in the dialog.
 */
using System;
using System.ComponentModel;
using System.DirectoryServices;
using System.Runtime.InteropServices;
using System.Security.Principal;
using System.Windows.Forms;

using TalbeTia.UI.Windows;
using Telrirex.Framework;
using Telrirex.Framework.Forms;
using GartaDex;
using GartaDex.Resources;

namespace Telrirex.Scheduler.Forms
{
    internal partial class WindowsLoginForm : Form
    {
        public string Username
        {
            get { return txtUsername.Text; }
        }

        public string Password
        {
            get { return txtPassword.Text; }
        }

        /// <summary>
        /// The this-computer caption is built from the machine name, so choosing it gives the bare
        /// name: on a machine called PC1 the result is PC1. Any other text is returned unchanged.
        /// </summary>
        public string Domain
        {
            get { return cboDomain.Text == string.Format(StringResources.ThisComputerCaption, Environment.MachineName) ? Environment.MachineName : cboDomain.Text; }
        }

        public string TxtUserName { get; set; }

        public WindowsLoginForm()
        {
            this.InitializeComponent();
            this.LoadCurrentUserAccount();
            this.Text = ProductManager.Instance.Edition;
        }

        /// <summary>
        /// Unlike the parameterless constructor, this neither loads the current account nor sets
        /// the window title.
        /// </summary>
        public WindowsLoginForm(string username, string domain)
        {
            this.InitializeComponent();
            this.txtUsername.Text = username;
            this.cboDomain.Text = domain;
        }

        /// <summary>
        /// User name and domain are read back from a TaskInfo whose Account is set to the current
        /// Windows identity name.
        /// </summary>
        private void LoadCurrentUserAccount()
        {
            var taskInfo = new TaskInfo(string.Empty, null);
            taskInfo.Account = WindowsIdentity.GetCurrent().Name;
            this.txtUsername.Text = taskInfo.Username;
            this.cboDomain.Text = taskInfo.Domain;
        }

        private bool ValidateAccount()
        {
            var selectedDomain = this.cboDomain.Text;
            var thisComputerDomain = string.Format(StringResources.ThisComputerCaption, Environment.MachineName);
            if (selectedDomain == thisComputerDomain)
            {
                selectedDomain = Environment.MachineName;
            }

            // A batch logon tests the credentials; the token serves only as proof of success and
            // is disposed at once.
            if (WinApi.LogonUser(this.txtUsername.Text, selectedDomain, this.txtPassword.Text,
                                  WinApi.LogonType.LOGON32_LOGON_BATCH,
                                  WinApi.LogonProvider.LOGON32_PROVIDER_DEFAULT,
                                  out SafeTokenHandle token))
            {
                token.Dispose();
                return true;
            }
            // Created right after the failed call so that it carries that call's Win32 error text.
            // Answering Yes accepts the account despite the failure.
            var ex = new Win32Exception();
            var dialogResult = JetMessageBoxNoHeader.Show(string.Format(StringResources.WindowsLogonValidateFailedMessage, Environment.NewLine, ex.Message),
                                                          this.Handle, JetDialogIcon.Exclamation, null, null, null, JetDialogButtons.Yes | JetDialogButtons.No);
            JetLogger.Instance.Log(ex);
            return dialogResult == JetDialogResult.Yes;
        }

        private void btnOK_Click(object sender, EventArgs e)
        {
            this.TxtUserName = this.txtUsername.Text;
            DialogResult = System.Windows.Forms.DialogResult.OK;
            this.Close();
        }

        private void cboDomain_DropDown(object sender, EventArgs e)
        {
            using (new WaitCursor())
            {
                // Items are rebuilt on every drop-down. Directory errors leave only the
                // this-computer entry, which is added last in every case.
                this.cboDomain.Items.Clear();
                try
                {
                    var searcher = new DirectorySearcher("objectCategory=Domain");
                    foreach (SearchResult searchResult in searcher.FindAll())
                    {
                        foreach (var item in searchResult.Properties["name"])
                        {
                            this.cboDomain.Items.Add(item.ToString().ToUpper());
                        }
                    }
                }
                catch (InvalidOperationException) { }
                catch (NotSupportedException) { }
                catch (COMException) { }

                this.cboDomain.Items.Add(string.Format(StringResources.ThisComputerCaption, Environment.MachineName));
            }
        }

        private void WindowsLoginForm_FormClosing(object sender, FormClosingEventArgs e)
        {
            if (DialogResult == System.Windows.Forms.DialogResult.OK)
            {
                if ((Environment.OSVersion.Version.Major == 5) && (Environment.OSVersion.Version.Minor == 0)) // do not check if Win2000
                {
                    return;
                }

                if (!this.ValidateAccount())
                {
                    e.Cancel = true;
                }
            }
        }
    }
}
