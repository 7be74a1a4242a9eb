namespace Telrirex.Drilldown.Forms
{
    internal partial class NavUserDataUploadForm
    {
        private System.ComponentModel.IContainer components;
        private System.Windows.Forms.Button CancellationButton;
        private System.Windows.Forms.Button OkButton;
        private System.Windows.Forms.TableLayoutPanel TableLayoutPanel;
        private System.Windows.Forms.Label FormLabel;
        private System.Windows.Forms.TableLayoutPanel ButtonTableLayoutPanel;
        private System.Windows.Forms.TextBox FormTextBox;

        protected override void Dispose(bool disposing)
        {
            if (disposing && components != null)
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        private void InitializeComponent()
        {
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(NavUserDataUploadForm));
            this.CancellationButton = new System.Windows.Forms.Button();
            this.OkButton = new System.Windows.Forms.Button();
            this.TableLayoutPanel = new System.Windows.Forms.TableLayoutPanel();
            this.FormLabel = new System.Windows.Forms.Label();
            this.FormTextBox = new System.Windows.Forms.TextBox();
            this.ButtonTableLayoutPanel = new System.Windows.Forms.TableLayoutPanel();
            this.TableLayoutPanel.SuspendLayout();
            this.ButtonTableLayoutPanel.SuspendLayout();
            this.SuspendLayout();
            // 
            // CancellationButton
            // 
            resources.ApplyResources(this.CancellationButton, "CancellationButton");
            this.CancellationButton.DialogResult = System.Windows.Forms.DialogResult.Cancel;
            this.CancellationButton.Name = "CancellationButton";
            this.CancellationButton.UseVisualStyleBackColor = true;
            // 
            // OkButton
            // 
            resources.ApplyResources(this.OkButton, "OkButton");
            this.OkButton.DialogResult = System.Windows.Forms.DialogResult.OK;
            this.OkButton.Name = "OkButton";
            this.OkButton.UseVisualStyleBackColor = true;
            // 
            // TableLayoutPanel
            // 
            resources.ApplyResources(this.TableLayoutPanel, "TableLayoutPanel");
            this.TableLayoutPanel.Controls.Add(this.FormLabel, 0, 0);
            this.TableLayoutPanel.Controls.Add(this.FormTextBox, 1, 0);
            this.TableLayoutPanel.Name = "TableLayoutPanel";
            // 
            // FormLabel
            // 
            resources.ApplyResources(this.FormLabel, "FormLabel");
            this.FormLabel.Name = "FormLabel";
            // 
            // FormTextBox
            // 
            resources.ApplyResources(this.FormTextBox, "FormTextBox");
            this.FormTextBox.Name = "FormTextBox";
            // 
            // ButtonTableLayoutPanel
            // 
            resources.ApplyResources(this.ButtonTableLayoutPanel, "ButtonTableLayoutPanel");
            this.ButtonTableLayoutPanel.Controls.Add(this.OkButton, 0, 0);
            this.ButtonTableLayoutPanel.Controls.Add(this.CancellationButton, 1, 0);
            this.ButtonTableLayoutPanel.Name = "ButtonTableLayoutPanel";
            // 
            // NavUserDataUploadForm
            // 
            this.AcceptButton = this.OkButton;
            resources.ApplyResources(this, "$this");
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.CancelButton = this.CancellationButton;
            this.Controls.Add(this.ButtonTableLayoutPanel);
            this.Controls.Add(this.TableLayoutPanel);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedSingle;
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "NavUserDataUploadForm";
            this.FormClosing += new System.Windows.Forms.FormClosingEventHandler(this.NavUserDataUploadForm_FormClosing);
            this.TableLayoutPanel.ResumeLayout(false);
            this.TableLayoutPanel.PerformLayout();
            this.ButtonTableLayoutPanel.ResumeLayout(false);
            this.ButtonTableLayoutPanel.PerformLayout();
            this.ResumeLayout(false);
            this.PerformLayout();
        }
    }
}
