using System.Windows.Forms;

namespace Telrirex.Framework.Forms
{
    partial class FilterLookupForm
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
            this.components = new System.ComponentModel.Container();
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(FilterLookupForm));
            this.CancellationButton = new System.Windows.Forms.Button();
            this.OkButton = new System.Windows.Forms.Button();
            this.TableLayoutPanel = new System.Windows.Forms.TableLayoutPanel();
            this.ValuesPanel = new System.Windows.Forms.Panel();
            this.OperatorContextMenuStrip = new System.Windows.Forms.ContextMenuStrip(this.components);
            this.InsertToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.toolStripSeparator1 = new System.Windows.Forms.ToolStripSeparator();
            this.OrToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.RangeToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.LessThanToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.GreaterThanToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.EqualsToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.AndToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.NotToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.ParenthesesToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.StarToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.CurrentFilterTextBox = new System.Windows.Forms.TextBox();
            this.OrButton = new System.Windows.Forms.Button();
            this.RangeButton = new System.Windows.Forms.Button();
            this.LessThanButton = new System.Windows.Forms.Button();
            this.GreaterThanButton = new System.Windows.Forms.Button();
            this.EqualsButton = new System.Windows.Forms.Button();
            this.AndButton = new System.Windows.Forms.Button();
            this.NotButton = new System.Windows.Forms.Button();
            this.ParenthesesButton = new System.Windows.Forms.Button();
            this.InsertButton = new System.Windows.Forms.Button();
            this.ToolTip = new System.Windows.Forms.ToolTip(this.components);
            this.StarButton = new System.Windows.Forms.Button();
            this.elementHost1 = new System.Windows.Forms.Integration.ElementHost();
            this.listFilterControl1 = new global::TalbeTia.UI.Controls.ListFilterControl();
            this.TableLayoutPanel.SuspendLayout();
            this.OperatorContextMenuStrip.SuspendLayout();
            this.SuspendLayout();
            // 
            // CancellationButton
            // 
            resources.ApplyResources(this.CancellationButton, "CancellationButton");
            this.CancellationButton.DialogResult = System.Windows.Forms.DialogResult.Cancel;
            this.CancellationButton.Name = "CancellationButton";
            this.CancellationButton.UseVisualStyleBackColor = true;
            this.CancellationButton.Click += new System.EventHandler(this.CancellationButton_Click);
            // 
            // OkButton
            // 
            resources.ApplyResources(this.OkButton, "OkButton");
            this.OkButton.DialogResult = System.Windows.Forms.DialogResult.OK;
            this.OkButton.Name = "OkButton";
            this.OkButton.UseVisualStyleBackColor = true;
            this.OkButton.Click += new System.EventHandler(this.OkButton_Click);
            // 
            // TableLayoutPanel
            // 
            resources.ApplyResources(this.TableLayoutPanel, "TableLayoutPanel");
            this.TableLayoutPanel.Controls.Add(this.OkButton, 0, 0);
            this.TableLayoutPanel.Controls.Add(this.CancellationButton, 1, 0);
            this.TableLayoutPanel.Name = "TableLayoutPanel";
            // 
            // ValuesPanel
            // 
            resources.ApplyResources(this.ValuesPanel, "ValuesPanel");
            this.ValuesPanel.ContextMenuStrip = this.OperatorContextMenuStrip;
            this.ValuesPanel.Name = "ValuesPanel";
            // 
            // ContextMenuStrip
            // 
            this.OperatorContextMenuStrip.Items.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.InsertToolStripMenuItem,
            this.toolStripSeparator1,
            this.OrToolStripMenuItem,
            this.RangeToolStripMenuItem,
            this.LessThanToolStripMenuItem,
            this.GreaterThanToolStripMenuItem,
            this.EqualsToolStripMenuItem,
            this.AndToolStripMenuItem,
            this.NotToolStripMenuItem,
            this.ParenthesesToolStripMenuItem,
            this.StarToolStripMenuItem});
            this.OperatorContextMenuStrip.Name = "ContextMenuStrip";
            resources.ApplyResources(this.OperatorContextMenuStrip, "OperatorContextMenuStrip");
            // 
            // InsertToolStripMenuItem
            // 
            this.InsertToolStripMenuItem.Name = "InsertToolStripMenuItem";
            resources.ApplyResources(this.InsertToolStripMenuItem, "InsertToolStripMenuItem");
            this.InsertToolStripMenuItem.Click += new System.EventHandler(this.InsertButton_Click);
            // 
            // toolStripSeparator1
            // 
            this.toolStripSeparator1.Name = "toolStripSeparator1";
            resources.ApplyResources(this.toolStripSeparator1, "toolStripSeparator1");
            // 
            // OrToolStripMenuItem
            // 
            this.OrToolStripMenuItem.Name = "OrToolStripMenuItem";
            resources.ApplyResources(this.OrToolStripMenuItem, "OrToolStripMenuItem");
            this.OrToolStripMenuItem.Click += new System.EventHandler(this.OrToolStripButton_Click);
            // 
            // RangeToolStripMenuItem
            // 
            this.RangeToolStripMenuItem.Name = "RangeToolStripMenuItem";
            resources.ApplyResources(this.RangeToolStripMenuItem, "RangeToolStripMenuItem");
            this.RangeToolStripMenuItem.Click += new System.EventHandler(this.RangeToolStripButton_Click);
            // 
            // LessThanToolStripMenuItem
            // 
            this.LessThanToolStripMenuItem.Name = "LessThanToolStripMenuItem";
            resources.ApplyResources(this.LessThanToolStripMenuItem, "LessThanToolStripMenuItem");
            this.LessThanToolStripMenuItem.Click += new System.EventHandler(this.LessThanToolStripButton_Click);
            // 
            // GreaterThanToolStripMenuItem
            // 
            this.GreaterThanToolStripMenuItem.Name = "GreaterThanToolStripMenuItem";
            resources.ApplyResources(this.GreaterThanToolStripMenuItem, "GreaterThanToolStripMenuItem");
            this.GreaterThanToolStripMenuItem.Click += new System.EventHandler(this.GreaterThanToolStripButton_Click);
            // 
            // EqualsToolStripMenuItem
            // 
            this.EqualsToolStripMenuItem.Name = "EqualsToolStripMenuItem";
            resources.ApplyResources(this.EqualsToolStripMenuItem, "EqualsToolStripMenuItem");
            this.EqualsToolStripMenuItem.Click += new System.EventHandler(this.EqualsToolStripButton_Click);
            // 
            // AndToolStripMenuItem
            // 
            this.AndToolStripMenuItem.Name = "AndToolStripMenuItem";
            resources.ApplyResources(this.AndToolStripMenuItem, "AndToolStripMenuItem");
            this.AndToolStripMenuItem.Click += new System.EventHandler(this.AndToolStripButton_Click);
            // 
            // NotToolStripMenuItem
            // 
            this.NotToolStripMenuItem.Name = "NotToolStripMenuItem";
            resources.ApplyResources(this.NotToolStripMenuItem, "NotToolStripMenuItem");
            this.NotToolStripMenuItem.Click += new System.EventHandler(this.NotToolStripButton_Click);
            // 
            // ParenthesesToolStripMenuItem
            // 
            this.ParenthesesToolStripMenuItem.Name = "ParenthesesToolStripMenuItem";
            resources.ApplyResources(this.ParenthesesToolStripMenuItem, "ParenthesesToolStripMenuItem");
            this.ParenthesesToolStripMenuItem.Click += new System.EventHandler(this.ParenthesesToolStripButton_Click);
            // 
            // StarToolStripMenuItem
            // 
            this.StarToolStripMenuItem.Name = "StarToolStripMenuItem";
            resources.ApplyResources(this.StarToolStripMenuItem, "StarToolStripMenuItem");
            this.StarToolStripMenuItem.Click += new System.EventHandler(this.StarButton_Click);
            // 
            // CurrentFilterTextBox
            // 
            this.CurrentFilterTextBox.AllowDrop = true;
            resources.ApplyResources(this.CurrentFilterTextBox, "CurrentFilterTextBox");
            this.CurrentFilterTextBox.HideSelection = false;
            this.CurrentFilterTextBox.Name = "CurrentFilterTextBox";
            this.CurrentFilterTextBox.TextChanged += new System.EventHandler(this.CurrentFilterTextBox_TextChanged);
            this.CurrentFilterTextBox.DragDrop += new System.Windows.Forms.DragEventHandler(this.CurrentFilterTextBox_DragDrop);
            this.CurrentFilterTextBox.DragOver += new System.Windows.Forms.DragEventHandler(this.CurrentFilterTextBox_DragOver);
            this.CurrentFilterTextBox.PreviewKeyDown += new System.Windows.Forms.PreviewKeyDownEventHandler(this.TextBox_PreviewKeyDown);
            // 
            // OrButton
            // 
            resources.ApplyResources(this.OrButton, "OrButton");
            this.OrButton.Name = "OrButton";
            this.ToolTip.SetToolTip(this.OrButton, resources.GetString("OrButton.ToolTip"));
            this.OrButton.UseVisualStyleBackColor = true;
            this.OrButton.Click += new System.EventHandler(this.OrToolStripButton_Click);
            // 
            // RangeButton
            // 
            resources.ApplyResources(this.RangeButton, "RangeButton");
            this.RangeButton.Name = "RangeButton";
            this.ToolTip.SetToolTip(this.RangeButton, resources.GetString("RangeButton.ToolTip"));
            this.RangeButton.UseVisualStyleBackColor = true;
            this.RangeButton.Click += new System.EventHandler(this.RangeToolStripButton_Click);
            // 
            // LessThanButton
            // 
            resources.ApplyResources(this.LessThanButton, "LessThanButton");
            this.LessThanButton.Name = "LessThanButton";
            this.ToolTip.SetToolTip(this.LessThanButton, resources.GetString("LessThanButton.ToolTip"));
            this.LessThanButton.UseVisualStyleBackColor = true;
            this.LessThanButton.Click += new System.EventHandler(this.LessThanToolStripButton_Click);
            // 
            // GreaterThanButton
            // 
            resources.ApplyResources(this.GreaterThanButton, "GreaterThanButton");
            this.GreaterThanButton.Name = "GreaterThanButton";
            this.ToolTip.SetToolTip(this.GreaterThanButton, resources.GetString("GreaterThanButton.ToolTip"));
            this.GreaterThanButton.UseVisualStyleBackColor = true;
            this.GreaterThanButton.Click += new System.EventHandler(this.GreaterThanToolStripButton_Click);
            // 
            // EqualsButton
            // 
            resources.ApplyResources(this.EqualsButton, "EqualsButton");
            this.EqualsButton.Name = "EqualsButton";
            this.ToolTip.SetToolTip(this.EqualsButton, resources.GetString("EqualsButton.ToolTip"));
            this.EqualsButton.UseVisualStyleBackColor = true;
            this.EqualsButton.Click += new System.EventHandler(this.EqualsToolStripButton_Click);
            // 
            // AndButton
            // 
            resources.ApplyResources(this.AndButton, "AndButton");
            this.AndButton.Name = "AndButton";
            this.ToolTip.SetToolTip(this.AndButton, resources.GetString("AndButton.ToolTip"));
            this.AndButton.UseVisualStyleBackColor = true;
            this.AndButton.Click += new System.EventHandler(this.AndToolStripButton_Click);
            // 
            // NotButton
            // 
            resources.ApplyResources(this.NotButton, "NotButton");
            this.NotButton.Name = "NotButton";
            this.ToolTip.SetToolTip(this.NotButton, resources.GetString("NotButton.ToolTip"));
            this.NotButton.UseVisualStyleBackColor = true;
            this.NotButton.Click += new System.EventHandler(this.NotToolStripButton_Click);
            // 
            // ParenthesesButton
            // 
            resources.ApplyResources(this.ParenthesesButton, "ParenthesesButton");
            this.ParenthesesButton.Name = "ParenthesesButton";
            this.ToolTip.SetToolTip(this.ParenthesesButton, resources.GetString("ParenthesesButton.ToolTip"));
            this.ParenthesesButton.UseVisualStyleBackColor = true;
            this.ParenthesesButton.Click += new System.EventHandler(this.ParenthesesToolStripButton_Click);
            // 
            // InsertButton
            // 
            resources.ApplyResources(this.InsertButton, "InsertButton");
            this.InsertButton.Name = "InsertButton";
            this.ToolTip.SetToolTip(this.InsertButton, resources.GetString("InsertButton.ToolTip"));
            this.InsertButton.UseVisualStyleBackColor = true;
            this.InsertButton.Click += new System.EventHandler(this.InsertButton_Click);
            // 
            // StarButton
            // 
            resources.ApplyResources(this.StarButton, "StarButton");
            this.StarButton.Name = "StarButton";
            this.ToolTip.SetToolTip(this.StarButton, resources.GetString("StarButton.ToolTip"));
            this.StarButton.UseVisualStyleBackColor = true;
            this.StarButton.Click += new System.EventHandler(this.StarButton_Click);
            // 
            // elementHost1
            // 
            resources.ApplyResources(this.elementHost1, "elementHost1");
            this.elementHost1.Name = "elementHost1";
            this.elementHost1.Child = this.listFilterControl1;
            // 
            // FilterLookupForm
            // 
            this.AcceptButton = this.OkButton;
            resources.ApplyResources(this, "$this");
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.BackColor = System.Drawing.SystemColors.Control;
            this.CancelButton = this.CancellationButton;
            this.Controls.Add(this.elementHost1);
            this.Controls.Add(this.StarButton);
            this.Controls.Add(this.InsertButton);
            this.Controls.Add(this.ValuesPanel);
            this.Controls.Add(this.ParenthesesButton);
            this.Controls.Add(this.NotButton);
            this.Controls.Add(this.AndButton);
            this.Controls.Add(this.EqualsButton);
            this.Controls.Add(this.GreaterThanButton);
            this.Controls.Add(this.LessThanButton);
            this.Controls.Add(this.RangeButton);
            this.Controls.Add(this.OrButton);
            this.Controls.Add(this.CurrentFilterTextBox);
            this.Controls.Add(this.TableLayoutPanel);
            this.KeyPreview = true;
            this.Name = "FilterLookupForm";
            this.KeyDown += new System.Windows.Forms.KeyEventHandler(this.FilterLookupForm_KeyDown);
            this.TableLayoutPanel.ResumeLayout(false);
            this.TableLayoutPanel.PerformLayout();
            this.OperatorContextMenuStrip.ResumeLayout(false);
            this.ResumeLayout(false);
            this.PerformLayout();

        }

        #endregion
        private System.Windows.Forms.Button CancellationButton;
        private System.Windows.Forms.Button OkButton;
        private System.Windows.Forms.TableLayoutPanel TableLayoutPanel;
        private System.Windows.Forms.Panel ValuesPanel;
        private System.Windows.Forms.TextBox CurrentFilterTextBox;
        private System.Windows.Forms.Button OrButton;
        private System.Windows.Forms.Button RangeButton;
        private System.Windows.Forms.Button LessThanButton;
        private System.Windows.Forms.Button GreaterThanButton;
        private System.Windows.Forms.Button EqualsButton;
        private System.Windows.Forms.Button AndButton;
        private System.Windows.Forms.Button NotButton;
        private System.Windows.Forms.Button ParenthesesButton;
        private System.Windows.Forms.Button InsertButton;
        private System.Windows.Forms.ContextMenuStrip OperatorContextMenuStrip;
        private System.Windows.Forms.ToolStripMenuItem InsertToolStripMenuItem;
        private System.Windows.Forms.ToolStripSeparator toolStripSeparator1;
        private System.Windows.Forms.ToolStripMenuItem OrToolStripMenuItem;
        private System.Windows.Forms.ToolStripMenuItem RangeToolStripMenuItem;
        private System.Windows.Forms.ToolStripMenuItem LessThanToolStripMenuItem;
        private System.Windows.Forms.ToolStripMenuItem GreaterThanToolStripMenuItem;
        private System.Windows.Forms.ToolStripMenuItem EqualsToolStripMenuItem;
        private System.Windows.Forms.ToolStripMenuItem AndToolStripMenuItem;
        private System.Windows.Forms.ToolStripMenuItem NotToolStripMenuItem;
        private System.Windows.Forms.ToolStripMenuItem ParenthesesToolStripMenuItem;
        private System.Windows.Forms.ToolTip ToolTip;
        private System.Windows.Forms.Button StarButton;
        private System.Windows.Forms.ToolStripMenuItem StarToolStripMenuItem;
        private System.Windows.Forms.Integration.ElementHost elementHost1;
        private global::TalbeTia.UI.Controls.ListFilterControl listFilterControl1;
    }
}
