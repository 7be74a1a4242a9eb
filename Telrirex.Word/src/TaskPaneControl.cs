/*
 * Task pane that lets a user pick an XML file, shows a loaded part's elements as a tree and turns
 * the user's choices into insert requests. Until LoadPart runs, only the select-part panel with
 * its Browse button is visible. Browsing does not build the tree itself: it raises XmlPartUpdated
 * with the file's text, and the tree appears once a caller passes a part to LoadPart. The Insert
 * button, the context menu items and a double-click on a leaf each raise InsertContent with the
 * element stored in the node's Tag.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Text;
using System.Windows.Forms;
using IO = System.IO;
using Telerik.WinControls;
using Telerik.WinControls.Themes;
using Telerik.WinControls.UI;
using Core = Telrirex.Word.Core;
using WordResources = Telrirex.Word.Resources.WordResources;

namespace Telrirex.Word
{
    internal class TaskPaneControl : UserControl
    {
        /// <summary>
        /// Element name whose node shows a localized caption instead of its display name.
        /// </summary>
        private const string LabelsElementName = "Labels";

        public event EventHandler<InsertContentEventArgs> InsertContent;
        public event EventHandler<XmlPartUpdatedEventArgs> XmlPartUpdated;

        private OpenFileDialog OpenFileDialog;
        private TableLayoutPanel TaskPaneTableLayoutPanel;
        private TableLayoutPanel SelectPartTableLayoutPanel;
        private Button BrowseButton;
        private Label SelectAPartLabel;
        private Label NoPartDetectedLabel;
        private TableLayoutPanel TreeViewTableLayoutPanel;
        private RadTreeView TreeView;
        private TableLayoutPanel HeaderTableLayoutPanel;
        private PictureBox JetLogoPictureBox;
        private Panel ButtonSectionPanel;
        private Button InsertButton;
        private RadTextBox SearchTextBox;

        /// <summary>
        /// The last part passed to LoadPart; null until then.
        /// </summary>
        public Core.NavXmlPart Part { get; private set; }

        /// <summary>
        /// Attached to the tree only while a non-root node is selected, as
        /// TreeView_SelectedNodeChanged decides.
        /// </summary>
        private RadContextMenu InsertContextMenu { get; set; }

        private RadMenuItem InsertTextMenuItem { get; set; }

        private RadMenuItem InsertPictureMenuItem { get; set; }

        private RadMenuItem InsertRepeaterMenuItem { get; set; }

        private IContainer components = null;

        public TaskPaneControl()
        {
            // The dialog settings below need the controls that InitializeComponent creates, so
            // this call must come first.
            this.InitializeComponent();

            this.OpenFileDialog.InitialDirectory = Environment.GetFolderPath(Environment.SpecialFolder.Personal);
            this.OpenFileDialog.Filter = WordResources.XmlFilesCaption + " (*.xml)|*.xml|" + WordResources.AllFilesCaption + " (*.*)|*.*";
            this.OpenFileDialog.RestoreDirectory = true;
            this.BrowseButton.Click += this.BrowseButton_Click;

            // Starts with the tree panel hidden until a part is loaded.
            this.InitializeTreeView();
            this.InitializeContextMenu();
        }

        public void LoadPart(Core.NavXmlPart part)
        {
            if (part == null)
            {
                throw new ArgumentNullException("part");
            }

            this.Part = part;
            // Clearing first keeps a reload from appending a second copy of the tree; the root
            // element gets no node, and its children become the top-level nodes.
            this.TreeView.Nodes.Clear();
            this.LoadTree(part.Root.Children, null);

            this.ToggleTreeViewVisibility(true);
        }

        /// <summary>
        /// Hides rather than overrides Component.Dispose, so the part is released only when this is
        /// called through a TaskPaneControl reference; base.Dispose then runs Dispose(true).
        /// </summary>
        public new void Dispose()
        {
            if (this.Part != null)
            {
                this.Part.Dispose();
            }
            
            base.Dispose();
        }

        protected void OnInsertContent(InsertContentEventArgs e)
        {
            // Copying the delegate first keeps an unsubscribe between the null check and the call
            // from causing a null dereference.
            var insertContent = this.InsertContent;
            if (insertContent != null)
            {
                insertContent(this, e);
            }
        }

        protected virtual void OnXmlPartUpdated(XmlPartUpdatedEventArgs e)
        {
            var xmlPartUpdated = this.XmlPartUpdated;
            if (xmlPartUpdated != null)
            {
                xmlPartUpdated(this, e);
            }
        }
        
        private void InsertButton_Click(object sender, EventArgs e)
        {
            RadTreeNode node = this.TreeView.SelectedNode;
            if (node != null)
            {
                // A node with children, for example an element with three child nodes, is inserted
                // as a repeater; a leaf is inserted as text. This handler also serves the text and
                // repeater menu items.
                var contentType = node.Nodes.Count == 0 ? ContentType.Text : ContentType.Repeater;
                this.OnInsertContent(new InsertContentEventArgs((Core.NavXmlElement)node.Tag, contentType));
            }
            
        }

        private void InsertPictureMenuItem_Click(object sender, EventArgs e)
        {
            RadTreeNode node = this.TreeView.SelectedNode;
            if (node != null)
            {
                this.OnInsertContent(new InsertContentEventArgs((Core.NavXmlElement)node.Tag, ContentType.Picture));
            }
        }
        
        private void BrowseButton_Click(object sender, EventArgs e)
        {
            
            // Cancelling the dialog does nothing.
            if (this.OpenFileDialog.ShowDialog() == DialogResult.OK)
            {
                using (IO.Stream stream = this.OpenFileDialog.OpenFile())
                {
                    try
                    {
                        // The file is decoded as UTF-8 unless a byte-order mark says otherwise; the
                        // reader is not disposed separately because the enclosing using closes the stream.
                        var reader = new IO.StreamReader(stream, Encoding.UTF8);
                        this.OnXmlPartUpdated(new XmlPartUpdatedEventArgs(reader.ReadToEnd()));
                    }
                    catch (Exception ex)
                    {
                        // Any read failure is rethrown as a JetException, with Environment.NewLine
                        // and the original message as format arguments; only ex.Message is carried
                        // over.
                        throw new Core.JetException(String.Format(WordResources.XmlPartExceptionMessage, Environment.NewLine, ex.Message));
                    }
                }
            }
        }

        private void TreeView_NodeMouseDoubleClick(object sender, RadTreeViewEventArgs e)
        {
            // Only leaves insert on double-click; double-clicking a node with children is ignored.
            if (e.Node != null && e.Node.Nodes.Count == 0)
            {
                this.OnInsertContent(new InsertContentEventArgs((Core.NavXmlElement)e.Node.Tag, ContentType.Text));
            }
        }

        private void TreeView_SelectedNodeChanged(object sender, RadTreeViewEventArgs e)
        {
            // Top-level nodes, which have no parent, get no context menu. A repeater shows only
            // the repeater item, while a leaf shows the text and picture items.
            if (e.Node != null && e.Node.Parent != null)
            {
                var isRepeater = e.Node.Nodes.Count > 0;
                this.TreeView.RadContextMenu = this.InsertContextMenu;
                this.InsertRepeaterMenuItem.Visibility = isRepeater ? ElementVisibility.Visible : ElementVisibility.Collapsed;
                this.InsertTextMenuItem.Visibility = isRepeater ? ElementVisibility.Collapsed : ElementVisibility.Visible;
                this.InsertPictureMenuItem.Visibility = isRepeater ? ElementVisibility.Collapsed : ElementVisibility.Visible;
            }
            else
            {
                this.TreeView.RadContextMenu = null;
            }
        }

        private void SearchTextBox_TextChanged(object sender, EventArgs e)
        {
            var text = this.SearchTextBox.Text;
            // Setting Filter narrows the tree to the typed text. Expanding all makes matches under
            // collapsed parents visible, and clearing the box collapses the tree again.
            this.TreeView.Filter = text;
            if (String.IsNullOrEmpty(text))
            {
                this.TreeView.CollapseAll();
            }
            else
            {
                this.TreeView.ExpandAll();
            }
        }
        
        protected override void OnLoad(EventArgs e)
        {
            base.OnLoad(e);
            var theme = new Office2013LightTheme();
            // ApplicationThemeName is static, so this theme applies to every Telerik control in
            // the application, not only this pane.
            ThemeResolutionService.ApplicationThemeName = theme.ThemeName;
        }

        /// <summary>
        /// Builds the nodes depth first: each node gets its children before it is added to its
        /// parent, or to the tree's top level when parent is null. The element is kept in Tag so
        /// the insert handlers can cast it back.
        /// </summary>
        private void LoadTree(IEnumerable<Core.NavXmlElement> elements, RadTreeNode parent)
        {
            foreach (Core.NavXmlElement element in elements)
            {
                RadTreeNode current = new RadTreeNode(element.DisplayName);
                current.Tag = element;
                if (element.Name == LabelsElementName)
                {
                    current.Text = WordResources.LabelsCaption;
                }
                
                if (element.Children.Count > 0)
                {
                    this.LoadTree(element.Children, current);
                }

                if (parent == null)
                {
                    this.TreeView.Nodes.Add(current);
                }
                else
                {
                    parent.Nodes.Add(current);
                }
            }
        }

        private void ToggleTreeViewVisibility(bool visible)
        {
            this.TreeViewTableLayoutPanel.Visible = visible;
            // Exactly one of the tree panel and the select-part panel is visible at a time.
            this.SelectPartTableLayoutPanel.Visible = !visible;
        }

        private void InitializeTreeView()
        {
            // Selecting the node on any click lets SelectedNodeChanged set up the context menu for
            // the node that was clicked.
            this.TreeView.NodeMouseClick += (sender, args) => this.TreeView.SelectedNode = args.Node;
            this.TreeView.NodeMouseDoubleClick += this.TreeView_NodeMouseDoubleClick;
            this.TreeView.SelectedNodeChanged += this.TreeView_SelectedNodeChanged;
            this.ToggleTreeViewVisibility(false);
        }
        
        private void InitializeContextMenu()
        {
            this.InsertContextMenu = new RadContextMenu();
            this.InsertTextMenuItem = new RadMenuItem(WordResources.InsertTextCaption);
            // The text and repeater items share InsertButton_Click, which derives the content type
            // from the node's children; only the picture item has its own handler.
            this.InsertTextMenuItem.Click += this.InsertButton_Click;
            this.InsertPictureMenuItem = new RadMenuItem(WordResources.InsertPictureCaption);
            this.InsertPictureMenuItem.Click += this.InsertPictureMenuItem_Click;
            this.InsertRepeaterMenuItem = new RadMenuItem(WordResources.InsertRepeaterCaption);
            this.InsertRepeaterMenuItem.Click += this.InsertButton_Click;
            this.InsertContextMenu.Items.Add(this.InsertTextMenuItem);
            this.InsertContextMenu.Items.Add(this.InsertPictureMenuItem);
            this.InsertContextMenu.Items.Add(this.InsertRepeaterMenuItem);
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing && (this.components != null))
            {
                this.components.Dispose();
            }

            base.Dispose(disposing);
        }

        /// <summary>
        /// Places the header in row 0, the select-part panel in row 1 and the tree panel in row 2.
        /// Sizes and texts come from resources keyed by control name, and layout stays suspended
        /// until every control is configured.
        /// </summary>
        private void InitializeComponent()
        {
            var resources = new ComponentResourceManager(typeof(TaskPaneControl));
            this.OpenFileDialog = new OpenFileDialog();
            this.TaskPaneTableLayoutPanel = new TableLayoutPanel();
            this.SelectPartTableLayoutPanel = new TableLayoutPanel();
            this.BrowseButton = new Button();
            this.SelectAPartLabel = new Label();
            this.NoPartDetectedLabel = new Label();
            this.TreeViewTableLayoutPanel = new TableLayoutPanel();
            this.TreeView = new RadTreeView();
            this.ButtonSectionPanel = new Panel();
            this.InsertButton = new Button();
            this.SearchTextBox = new RadTextBox();
            this.HeaderTableLayoutPanel = new TableLayoutPanel();
            this.JetLogoPictureBox = new PictureBox();
            this.TaskPaneTableLayoutPanel.SuspendLayout();
            this.SelectPartTableLayoutPanel.SuspendLayout();
            this.TreeViewTableLayoutPanel.SuspendLayout();
            ((ISupportInitialize)this.TreeView).BeginInit();
            this.ButtonSectionPanel.SuspendLayout();
            ((ISupportInitialize)this.SearchTextBox).BeginInit();
            this.HeaderTableLayoutPanel.SuspendLayout();
            ((ISupportInitialize)this.JetLogoPictureBox).BeginInit();
            this.SuspendLayout();

            // TaskPaneTableLayoutPanel
            resources.ApplyResources(this.TaskPaneTableLayoutPanel, "TaskPaneTableLayoutPanel");
            this.TaskPaneTableLayoutPanel.BackColor = Color.Transparent;
            this.TaskPaneTableLayoutPanel.Controls.Add(this.SelectPartTableLayoutPanel, 0, 1);
            this.TaskPaneTableLayoutPanel.Controls.Add(this.TreeViewTableLayoutPanel, 0, 2);
            this.TaskPaneTableLayoutPanel.Controls.Add(this.HeaderTableLayoutPanel, 0, 0);
            this.TaskPaneTableLayoutPanel.Name = "TaskPaneTableLayoutPanel";

            // SelectPartTableLayoutPanel
            this.SelectPartTableLayoutPanel.BackColor = Color.Transparent;
            resources.ApplyResources(this.SelectPartTableLayoutPanel, "SelectPartTableLayoutPanel");
            this.SelectPartTableLayoutPanel.Controls.Add(this.BrowseButton, 0, 2);
            this.SelectPartTableLayoutPanel.Controls.Add(this.SelectAPartLabel, 0, 1);
            this.SelectPartTableLayoutPanel.Controls.Add(this.NoPartDetectedLabel, 0, 0);
            this.SelectPartTableLayoutPanel.Name = "SelectPartTableLayoutPanel";

            // BrowseButton
            this.BrowseButton.BackColor = Color.White;
            this.BrowseButton.FlatAppearance.BorderColor = Color.FromArgb(102, 102, 102);
            this.BrowseButton.FlatAppearance.MouseDownBackColor = Color.FromArgb(0, 102, 153);
            this.BrowseButton.FlatAppearance.MouseOverBackColor = Color.FromArgb(0, 153, 204);
            resources.ApplyResources(this.BrowseButton, "BrowseButton");
            this.BrowseButton.Name = "BrowseButton";
            this.BrowseButton.UseVisualStyleBackColor = false;

            // SelectAPartLabel
            resources.ApplyResources(this.SelectAPartLabel, "SelectAPartLabel");
            this.SelectAPartLabel.FlatStyle = FlatStyle.Flat;
            this.SelectAPartLabel.Name = "SelectAPartLabel";

            // NoPartDetectedLabel
            resources.ApplyResources(this.NoPartDetectedLabel, "NoPartDetectedLabel");
            this.NoPartDetectedLabel.FlatStyle = FlatStyle.Flat;
            this.NoPartDetectedLabel.Name = "NoPartDetectedLabel";

            // TreeViewTableLayoutPanel
            resources.ApplyResources(this.TreeViewTableLayoutPanel, "TreeViewTableLayoutPanel");
            this.TreeViewTableLayoutPanel.BackColor = Color.Transparent;
            this.TreeViewTableLayoutPanel.Controls.Add(this.TreeView, 0, 1);
            this.TreeViewTableLayoutPanel.Controls.Add(this.ButtonSectionPanel, 0, 2);
            this.TreeViewTableLayoutPanel.Controls.Add(this.SearchTextBox, 0, 0);
            this.TreeViewTableLayoutPanel.Name = "TreeViewTableLayoutPanel";

            // TreeView
            this.TreeView.BackColor = Color.Transparent;
            resources.ApplyResources(this.TreeView, "TreeView");
            this.TreeView.Name = "TreeView";
            this.TreeView.SpacingBetweenNodes = -1;
            ((RadTreeViewElement)this.TreeView.GetChildAt(0)).NodeSpacing = -1;
            ((RadTreeViewElement)this.TreeView.GetChildAt(0)).BorderWidth = 0F;

            // ButtonSectionPanel
            this.ButtonSectionPanel.BackColor = Color.FromArgb(153, 153, 153);
            this.ButtonSectionPanel.Controls.Add(this.InsertButton);
            resources.ApplyResources(this.ButtonSectionPanel, "ButtonSectionPanel");
            this.ButtonSectionPanel.Name = "ButtonSectionPanel";

            // InsertButton
            this.InsertButton.BackColor = Color.White;
            this.InsertButton.FlatAppearance.BorderColor = Color.FromArgb(102, 102, 102);
            this.InsertButton.FlatAppearance.MouseDownBackColor = Color.FromArgb(0, 102, 153);
            this.InsertButton.FlatAppearance.MouseOverBackColor = Color.FromArgb(0, 153, 204);
            resources.ApplyResources(this.InsertButton, "InsertButton");
            this.InsertButton.ForeColor = SystemColors.ControlText;
            this.InsertButton.Name = "InsertButton";
            this.InsertButton.UseVisualStyleBackColor = false;
            this.InsertButton.Click += this.InsertButton_Click;

            // SearchTextBox
            resources.ApplyResources(this.SearchTextBox, "SearchTextBox");
            this.SearchTextBox.Multiline = true;
            this.SearchTextBox.Name = "SearchTextBox";
            this.SearchTextBox.WordWrap = false;
            this.SearchTextBox.TextChanged += this.SearchTextBox_TextChanged;

            // HeaderTableLayoutPanel
            this.HeaderTableLayoutPanel.BackColor = Color.FromArgb(0, 153, 204);
            resources.ApplyResources(this.HeaderTableLayoutPanel, "HeaderTableLayoutPanel");
            this.HeaderTableLayoutPanel.Controls.Add(this.JetLogoPictureBox, 0, 0);
            this.HeaderTableLayoutPanel.Name = "HeaderTableLayoutPanel";

            // JetLogoPictureBox
            this.JetLogoPictureBox.BackColor = Color.Transparent;
            this.JetLogoPictureBox.Image = WordResources.JetExpressForWordReverseImage;
            resources.ApplyResources(this.JetLogoPictureBox, "JetLogoPictureBox");
            this.JetLogoPictureBox.Name = "JetLogoPictureBox";
            this.JetLogoPictureBox.TabStop = false;

            // TaskPaneControl
            resources.ApplyResources(this, "$this");
            this.AutoScaleMode = AutoScaleMode.Font;
            this.BackColor = Color.White;
            this.BorderStyle = System.Windows.Forms.BorderStyle.FixedSingle;
            this.Controls.Add(this.TaskPaneTableLayoutPanel);
            this.DoubleBuffered = true;
            this.Name = "TaskPaneControl";
            this.TaskPaneTableLayoutPanel.ResumeLayout(false);
            this.TaskPaneTableLayoutPanel.PerformLayout();
            this.SelectPartTableLayoutPanel.ResumeLayout(false);
            this.SelectPartTableLayoutPanel.PerformLayout();
            this.TreeViewTableLayoutPanel.ResumeLayout(false);
            ((ISupportInitialize)this.TreeView).EndInit();
            this.ButtonSectionPanel.ResumeLayout(false);
            ((ISupportInitialize)this.SearchTextBox).EndInit();
            this.HeaderTableLayoutPanel.ResumeLayout(false);
            ((ISupportInitialize)this.JetLogoPictureBox).EndInit();
            this.ResumeLayout(false);
            this.PerformLayout();
        }
    }
}
