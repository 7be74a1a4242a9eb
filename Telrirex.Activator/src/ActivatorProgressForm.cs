using System;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;

namespace Telrirex.Activator
{
    /// <summary>
    /// A progress form displaying progress on activating or deactivating the add-in.
    /// </summary>
    internal class ActivatorProgressForm : Form
    {
        /// <summary>
        /// Stays null because InitializeComponent never assigns it. The null check in Dispose
        /// relies on this.
        /// </summary>
        private IContainer components = null;

        private Label lblMessage;
        private ProgressBar prgActivation;

        /// <summary>
        /// Initializes a new instance of the ActivatorProgressForm class.
        /// </summary>
        /// <param name="message">Message to display on the form.</param>
        public ActivatorProgressForm(string message)
        {
            this.InitializeComponent();
            // Set after InitializeComponent so the caller's message replaces the designer's
            // default text.
            this.lblMessage.Text = message;
        }

        /// <summary>
        /// Clean up any resources being used.
        /// </summary>
        /// <param name="disposing">Disposes unmanaged and managed resources when true, disposes only unmanged resources when false.</param>
        protected override void Dispose(bool disposing)
        {
            // When disposing is false, only the base class cleanup runs.
            if (disposing && (this.components != null))
            {
                this.components.Dispose();
            }

            base.Dispose(disposing);
        }
        
        /// <summary>
        /// Required method for Designer support - do not modify
        /// the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent()
        {
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(ActivatorProgressForm));
            
            this.lblMessage = new System.Windows.Forms.Label();
            this.prgActivation = new System.Windows.Forms.ProgressBar();
            this.SuspendLayout();
            
            // lblMessage
            this.lblMessage.AutoSize = true;
            this.lblMessage.Location = new System.Drawing.Point(9, 9);
            this.lblMessage.Name = "lblMessage";
            this.lblMessage.Size = new System.Drawing.Size(130, 13);
            this.lblMessage.TabIndex = 0;
            this.lblMessage.Text = "Activating the Jet add-in...";
            
            // prgActivation
            this.prgActivation.Location = new System.Drawing.Point(10, 31);
            this.prgActivation.Name = "prgActivation";
            this.prgActivation.Size = new System.Drawing.Size(317, 23);
            this.prgActivation.Style = System.Windows.Forms.ProgressBarStyle.Marquee;
            this.prgActivation.TabIndex = 1;
            
            // ActivatorProgressForm
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.ClientSize = new System.Drawing.Size(336, 66);
            this.ControlBox = false;
            this.Controls.Add(this.prgActivation);
            this.Controls.Add(this.lblMessage);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedSingle;
            this.Icon = ((System.Drawing.Icon)(resources.GetObject("$this.Icon")));
            this.Name = "ActivatorProgressForm";
            this.ShowInTaskbar = false;
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterScreen;
            this.Text = "Jet";
            this.ResumeLayout(false);
            this.PerformLayout();
        }
    }
}
