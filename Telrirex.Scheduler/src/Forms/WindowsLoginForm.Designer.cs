namespace Telrirex.Scheduler.Forms
{
    partial class WindowsLoginForm
    {
        /// <summary>
        /// Required designer variable.
        /// </summary>
        private System.ComponentModel.IContainer components = null;

        /// <summary>
        /// Clean up any resources being used.
        /// </summary>
        /// <param name="disposing">true if managed resources should be disposed; otherwise, false.</param>
        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        #region Windows Form Designer generated code

        /// <summary>
        /// Required method for Designer support - do not modify
        /// the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent()
        {
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(WindowsLoginForm));
            this.lblSpecifyLogin = new System.Windows.Forms.Label();
            this.btnCancel = new System.Windows.Forms.Button();
            this.btnOK = new System.Windows.Forms.Button();
            this.tlpLogin = new System.Windows.Forms.TableLayoutPanel();
            this.lblLogOnTo = new System.Windows.Forms.Label();
            this.lblUserName = new System.Windows.Forms.Label();
            this.lblPassword = new System.Windows.Forms.Label();
            this.txtUsername = new System.Windows.Forms.TextBox();
            this.txtPassword = new System.Windows.Forms.TextBox();
            this.cboDomain = new System.Windows.Forms.ComboBox();
            this.tlpLogin.SuspendLayout();
            this.SuspendLayout();
            // 
            // lblSpecifyLogin
            // 
            resources.ApplyResources(this.lblSpecifyLogin, "lblSpecifyLogin");
            this.lblSpecifyLogin.Name = "lblSpecifyLogin";
            // 
            // btnCancel
            // 
            resources.ApplyResources(this.btnCancel, "btnCancel");
            this.btnCancel.DialogResult = System.Windows.Forms.DialogResult.Cancel;
            this.btnCancel.Name = "btnCancel";
            this.btnCancel.UseVisualStyleBackColor = true;
            // 
            // btnOK
            // 
            resources.ApplyResources(this.btnOK, "btnOK");
            this.btnOK.Name = "btnOK";
            this.btnOK.UseVisualStyleBackColor = true;
            this.btnOK.Click += new System.EventHandler(this.btnOK_Click);
            // 
            // tlpLogin
            // 
            resources.ApplyResources(this.tlpLogin, "tlpLogin");
            this.tlpLogin.Controls.Add(this.lblLogOnTo, 0, 2);
            this.tlpLogin.Controls.Add(this.lblUserName, 0, 0);
            this.tlpLogin.Controls.Add(this.lblPassword, 0, 1);
            this.tlpLogin.Controls.Add(this.txtUsername, 1, 0);
            this.tlpLogin.Controls.Add(this.txtPassword, 1, 1);
            this.tlpLogin.Controls.Add(this.cboDomain, 1, 2);
            this.tlpLogin.Name = "tlpLogin";
            // 
            // lblLogOnTo
            // 
            resources.ApplyResources(this.lblLogOnTo, "lblLogOnTo");
            this.lblLogOnTo.Name = "lblLogOnTo";
            // 
            // lblUserName
            // 
            resources.ApplyResources(this.lblUserName, "lblUserName");
            this.lblUserName.Name = "lblUserName";
            // 
            // lblPassword
            // 
            resources.ApplyResources(this.lblPassword, "lblPassword");
            this.lblPassword.Name = "lblPassword";
            // 
            // txtUsername
            // 
            resources.ApplyResources(this.txtUsername, "txtUsername");
            this.txtUsername.Name = "txtUsername";
            // 
            // txtPassword
            // 
            resources.ApplyResources(this.txtPassword, "txtPassword");
            this.txtPassword.Name = "txtPassword";
            this.txtPassword.UseSystemPasswordChar = true;
            // 
            // cboDomain
            // 
            resources.ApplyResources(this.cboDomain, "cboDomain");
            this.cboDomain.FormattingEnabled = true;
            this.cboDomain.Name = "cboDomain";
            this.cboDomain.DropDown += new System.EventHandler(this.cboDomain_DropDown);
            // 
            // WindowsLoginForm
            // 
            this.AcceptButton = this.btnOK;
            resources.ApplyResources(this, "$this");
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.CancelButton = this.btnCancel;
            this.Controls.Add(this.tlpLogin);
            this.Controls.Add(this.btnOK);
            this.Controls.Add(this.btnCancel);
            this.Controls.Add(this.lblSpecifyLogin);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedSingle;
            this.Name = "WindowsLoginForm";
            this.FormClosing += new System.Windows.Forms.FormClosingEventHandler(this.WindowsLoginForm_FormClosing);
            this.tlpLogin.ResumeLayout(false);
            this.tlpLogin.PerformLayout();
            this.ResumeLayout(false);
            this.PerformLayout();

        }

        #endregion

        private System.Windows.Forms.Label lblSpecifyLogin;
        private System.Windows.Forms.Button btnCancel;
        private System.Windows.Forms.Button btnOK;
        private System.Windows.Forms.TableLayoutPanel tlpLogin;
        private System.Windows.Forms.Label lblLogOnTo;
        private System.Windows.Forms.Label lblUserName;
        private System.Windows.Forms.Label lblPassword;
        private System.Windows.Forms.TextBox txtUsername;
        private System.Windows.Forms.TextBox txtPassword;
        private System.Windows.Forms.ComboBox cboDomain;
    }
}
