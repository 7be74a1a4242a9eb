namespace Telrirex.Scheduler.Forms
{
    partial class EmailForm
    {
        /// <summary>
        /// Required designer variable.
        /// </summary>
        private System.ComponentModel.IContainer components = null;

        private System.Windows.Forms.TextBox BodyTextBox;
        private System.Windows.Forms.Button OkButton;
        private System.Windows.Forms.Button FormCancelButton;
        private System.Windows.Forms.GroupBox SubjectGroup;
        private System.Windows.Forms.GroupBox BodyGroup;
        private System.Windows.Forms.ComboBox SubjectRangeComboBox;
        private System.Windows.Forms.ComboBox BodyRangeComboBox;
        private System.Windows.Forms.CheckBox BodyFromRangeOption;
        private System.Windows.Forms.ToolTip SubjectToolTip;
        private System.Windows.Forms.TableLayoutPanel ButtonsTableLayoutPanel;

        /// <summary>
        /// Clean up any resources being used.
        /// </summary>
        /// <param name="disposing">true if managed resources should be disposed; otherwise, false.</param>
        protected override void Dispose(bool disposing)
        {
            if ( disposing && ( components != null ) )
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
            this.components = new System.ComponentModel.Container();
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(EmailForm));
            this.BodyTextBox = new System.Windows.Forms.TextBox();
            this.OkButton = new System.Windows.Forms.Button();
            this.FormCancelButton = new System.Windows.Forms.Button();
            this.SubjectGroup = new System.Windows.Forms.GroupBox();
            this.SubjectRangeComboBox = new System.Windows.Forms.ComboBox();
            this.BodyGroup = new System.Windows.Forms.GroupBox();
            this.BodyFromRangeOption = new System.Windows.Forms.CheckBox();
            this.BodyRangeComboBox = new System.Windows.Forms.ComboBox();
            this.SubjectToolTip = new System.Windows.Forms.ToolTip(this.components);
            this.ButtonsTableLayoutPanel = new System.Windows.Forms.TableLayoutPanel();
            this.SubjectGroup.SuspendLayout();
            this.BodyGroup.SuspendLayout();
            this.ButtonsTableLayoutPanel.SuspendLayout();
            this.SuspendLayout();
            // 
            // BodyTextBox
            // 
            resources.ApplyResources(this.BodyTextBox, "BodyTextBox");
            this.BodyTextBox.Name = "BodyTextBox";
            // 
            // OkButton
            // 
            resources.ApplyResources(this.OkButton, "OkButton");
            this.OkButton.DialogResult = System.Windows.Forms.DialogResult.OK;
            this.OkButton.Name = "OkButton";
            this.OkButton.UseVisualStyleBackColor = true;
            this.OkButton.Click += new System.EventHandler(this.OkButton_Click);
            // 
            // FormCancelButton
            // 
            resources.ApplyResources(this.FormCancelButton, "FormCancelButton");
            this.FormCancelButton.DialogResult = System.Windows.Forms.DialogResult.Cancel;
            this.FormCancelButton.Name = "FormCancelButton";
            this.FormCancelButton.UseVisualStyleBackColor = true;
            // 
            // SubjectGroup
            // 
            resources.ApplyResources(this.SubjectGroup, "SubjectGroup");
            this.SubjectGroup.Controls.Add(this.SubjectRangeComboBox);
            this.SubjectGroup.Name = "SubjectGroup";
            this.SubjectGroup.TabStop = false;
            // 
            // SubjectRangeComboBox
            // 
            resources.ApplyResources(this.SubjectRangeComboBox, "SubjectRangeComboBox");
            this.SubjectRangeComboBox.AutoCompleteMode = System.Windows.Forms.AutoCompleteMode.SuggestAppend;
            this.SubjectRangeComboBox.AutoCompleteSource = System.Windows.Forms.AutoCompleteSource.ListItems;
            this.SubjectRangeComboBox.FormattingEnabled = true;
            this.SubjectRangeComboBox.Name = "SubjectRangeComboBox";
            this.SubjectToolTip.SetToolTip(this.SubjectRangeComboBox, resources.GetString("SubjectRangeComboBox.ToolTip"));
            // 
            // BodyGroup
            // 
            resources.ApplyResources(this.BodyGroup, "BodyGroup");
            this.BodyGroup.Controls.Add(this.BodyFromRangeOption);
            this.BodyGroup.Controls.Add(this.BodyRangeComboBox);
            this.BodyGroup.Controls.Add(this.BodyTextBox);
            this.BodyGroup.Name = "BodyGroup";
            this.BodyGroup.TabStop = false;
            // 
            // BodyFromRangeOption
            // 
            resources.ApplyResources(this.BodyFromRangeOption, "BodyFromRangeOption");
            this.BodyFromRangeOption.Name = "BodyFromRangeOption";
            this.BodyFromRangeOption.UseVisualStyleBackColor = true;
            this.BodyFromRangeOption.CheckedChanged += new System.EventHandler(this.MessageFromRangeOption_CheckedChanged);
            // 
            // BodyRangeComboBox
            // 
            resources.ApplyResources(this.BodyRangeComboBox, "BodyRangeComboBox");
            this.BodyRangeComboBox.FormattingEnabled = true;
            this.BodyRangeComboBox.Name = "BodyRangeComboBox";
            // 
            // SubjectToolTip
            // 
            this.SubjectToolTip.AutoPopDelay = 8000;
            this.SubjectToolTip.InitialDelay = 500;
            this.SubjectToolTip.IsBalloon = true;
            this.SubjectToolTip.ReshowDelay = 100;
            this.SubjectToolTip.ShowAlways = true;
            // 
            // ButtonsTableLayoutPanel
            // 
            resources.ApplyResources(this.ButtonsTableLayoutPanel, "ButtonsTableLayoutPanel");
            this.ButtonsTableLayoutPanel.Controls.Add(this.OkButton, 0, 0);
            this.ButtonsTableLayoutPanel.Controls.Add(this.FormCancelButton, 1, 0);
            this.ButtonsTableLayoutPanel.Name = "ButtonsTableLayoutPanel";
            // 
            // EmailForm
            // 
            resources.ApplyResources(this, "$this");
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.CancelButton = this.FormCancelButton;
            this.Controls.Add(this.ButtonsTableLayoutPanel);
            this.Controls.Add(this.BodyGroup);
            this.Controls.Add(this.SubjectGroup);
            this.Name = "EmailForm";
            this.ShowInTaskbar = false;
            this.FormClosing += new System.Windows.Forms.FormClosingEventHandler(this.EmailForm_FormClosing);
            this.Load += new System.EventHandler(this.EmailForm_Load);
            this.SubjectGroup.ResumeLayout(false);
            this.BodyGroup.ResumeLayout(false);
            this.BodyGroup.PerformLayout();
            this.ButtonsTableLayoutPanel.ResumeLayout(false);
            this.ButtonsTableLayoutPanel.PerformLayout();
            this.ResumeLayout(false);
            this.PerformLayout();

        }

        #endregion
    }
}
