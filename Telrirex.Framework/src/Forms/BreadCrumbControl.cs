/*
 * Implements a two-part navigation control: a tool strip where each split button stands for one
 * level of the trail, and an owner-drawn list view showing the children of CurrentCrumb.
 * SetBaseCrumb starts the trail with a single button. Moving forward (arrow click, Right key or a
 * drop-down menu item) appends a button through SetCurrentCrumb. Moving back (Left key or clicking
 * an earlier button) trims buttons and reloads the list. Every trail button and list item stores
 * its BreadCrumb in Tag, where navigation and drawing read it back; checks, edits, clicks and
 * expansions surface as the public events.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;
using System.Windows.Forms.VisualStyles;
using Telrirex.Framework.Resources;
using GartaDex.Resources;

namespace Telrirex.Framework.Forms
{
    internal class BreadCrumbControl : UserControl
    {
        #region Events

        /// <summary>
        /// Raised on a left double-click over an item holding a crumb. It passes the mouse
        /// arguments rather than the crumb, so handlers can read SelectedCrumb.
        /// </summary>
        public event EventHandler<EventArgs> Add;
        /// <summary>
        /// BeforeExpand carries the crumb about to become current; AfterExpand follows once its
        /// children are listed and its button has been added.
        /// </summary>
        public event EventHandler<BreadCrumbEventArgs> BeforeExpand;
        public event EventHandler<EventArgs> AfterExpand;
        public event EventHandler<EventArgs> SelectedCrumbChanged;
        public event EventHandler<BreadCrumbEventArgs> CrumbChecked;
        public event EventHandler<BreadCrumbEventArgs> CrumbCaptionChanged;
        public event EventHandler<BreadCrumbEventArgs> CrumbRightClicked;

        #endregion // Events

        #region Constants

        /// <summary>
        /// ExpansionArrowSize is the margin added on every side of the arrow's click area;
        /// CheckBoxPadding is the gap around the check box glyph.
        /// </summary>
        private const int ExpansionArrowSize = 8;
        private const int CheckBoxPadding = 2;

        #endregion // Constants

        #region Properties

        /// <summary>
        /// Only the first selected item counts, even with MultiSelect on; the value is null when
        /// nothing is selected.
        /// </summary>
        public BreadCrumb SelectedCrumb
        {
            get
            {
                if (CrumbsListView.SelectedItems.Count > 0)
                {
                    return CrumbsListView.SelectedItems[0].Tag as BreadCrumb;
                }
                return null;
            }
        }

        public bool DisplayCheckBoxes
        {
            get
            {
                return CrumbsListView.CheckBoxes;
            }
            set
            {
                CrumbsListView.CheckBoxes = value;
            }
        }

        public bool LabelEdit
        {
            get
            {
                return CrumbsListView.LabelEdit;
            }
            set
            {
                CrumbsListView.LabelEdit = value;
            }
        }

        public bool MultiSelect
        {
            get
            {
                return CrumbsListView.MultiSelect;
            }
            set
            {
                CrumbsListView.MultiSelect = value;
            }
        }

        /// <summary>
        /// The crumb whose children fill the list; LoadCrumbs reads it, so it has to be set before
        /// each reload.
        /// </summary>
        public BreadCrumb CurrentCrumb { get; private set; }

        #endregion // Properties

        #region Constructors

        public BreadCrumbControl()
        {
            // Must run first because it creates BreadCrumbsToolStrip, which the next line
            // configures.
            InitializeComponent();
            // Horrendous hack to prevent rounded corners in tool strip drop down highlight
            BreadCrumbsToolStrip.Renderer = new BreadCrumbButtonRenderer();
        }

        #endregion // Constructors

        #region Public methods

        /// <summary>
        /// Clears the whole trail so that the given crumb becomes its only button. baseCrumb must
        /// not be null, because LoadCrumbs reads its children.
        /// </summary>
        public void SetBaseCrumb(BreadCrumb baseCrumb)
        {
            BreadCrumbsToolStrip.Items.Clear();
            SetCurrentCrumb(baseCrumb);
            if (CrumbsListView.Items.Count > 0)
            {
                CrumbsListView.Items[0].Selected = true;
            }
        }

        /// <summary>
        /// Designed to fix incorrect scrollbars on list view; workaround for a bug in the Windows list view control
        /// </summary>
        public void ResetScrollbars()
        {
            CrumbsListView.Scrollable = false;
            CrumbsListView.Scrollable = true;
        }

        /// <summary>
        /// Re-applies bolding after the crumbs' flags change. An item is bold only when both
        /// Expandable and ExpandableChildren are set, whereas LoadCrumbs bolds on Expandable alone.
        /// Each pass builds a new Font from the item's current one.
        /// </summary>
        public void ResetExpandableCrumbs()
        {
            foreach (ListViewItem item in CrumbsListView.Items)
            {
                var crumb = item.Tag as BreadCrumb;
                if (crumb != null)
                {
                    item.Font = crumb.Expandable && crumb.ExpandableChildren
                        ? new Font(item.Font, FontStyle.Bold)
                        : new Font(item.Font, FontStyle.Regular);
                }
            }
        }

        #endregion // Public methods

        #region Private methods

        /// <summary>
        /// Makes the crumb current, lists its children, then appends a button for it at the right
        /// end of the trail. It never removes buttons, so callers trim the trail first when
        /// branching from an earlier level.
        /// </summary>
        private void SetCurrentCrumb(BreadCrumb crumb)
        {
            CurrentCrumb = crumb;
            LoadCrumbs();
            var dropDownButton = new ToolStripSplitButton(crumb.Caption)
            {
                DisplayStyle = ToolStripItemDisplayStyle.Text,
                Tag = crumb
            };
            // These handlers read the crumb back from Tag, so Tag must be set above.
            dropDownButton.ButtonClick += BreadCrumb_ButtonClick;
            dropDownButton.DropDownOpening += BreadCrumb_DropDownOpening;
            dropDownButton.DropDownItemClicked += BreadCrumb_DropDownItemClicked;
            dropDownButton.ToolTipText = string.Format(StringResources.BreadCrumbButtonTooltip, crumb.Caption);
            BreadCrumbsToolStrip.Items.Add(dropDownButton);
        }

        /// <summary>
        /// Rebuilds the list from CurrentCrumb's children, bolding expandable ones and copying each
        /// crumb's Checked state onto its item.
        /// </summary>
        private void LoadCrumbs()
        {
            CrumbsListView.Items.Clear();
            var items = new List<ListViewItem>();
            foreach (var crumb in CurrentCrumb.Crumbs)
            {
                var item = new ListViewItem(crumb.Caption) {Tag = crumb, Checked = crumb.Checked};
                if (crumb.Expandable)
                {
                    // Highlight all expandable items
                    item.Font = new Font(item.Font, FontStyle.Bold);
                }
                items.Add(item);
            }
            // ItemChecked is unhooked while items are added, so check states copied from the
            // crumbs do not come back through CrumbsListView_ItemChecked and raise CrumbChecked.
            CrumbsListView.ItemChecked -= CrumbsListView_ItemChecked;
            CrumbsListView.Items.AddRange(items.ToArray());
            CrumbsListView.ItemChecked += CrumbsListView_ItemChecked;
            // Selecting the first item raises SelectedCrumbChanged through SelectedIndexChanged;
            // with no children, focus moves to the trail instead.
            if (CrumbsListView.Items.Count > 0)
            {
                CrumbsListView.Items[0].Selected = true;
            }
            else
            {
                BreadCrumbsToolStrip.Focus();
            }
        }

        /// <summary>
        /// Does nothing unless the crumb has ExpandableChildren. Otherwise the expand events
        /// bracket the switch, so anything BeforeExpand handlers put into the crumb's Crumbs is
        /// listed by LoadCrumbs.
        /// </summary>
        private void NavigateForward(BreadCrumb selectedCrumb)
        {
            if (selectedCrumb.ExpandableChildren)
            {
                OnBeforeExpand(new BreadCrumbEventArgs(selectedCrumb));
                SetCurrentCrumb(selectedCrumb);
                OnAfterExpand(new EventArgs());
            }
        }

        /// <summary>
        /// The base button is never removed: with one button, nothing happens. Otherwise the last
        /// button is dropped and the crumb of the new last button is relisted. No expand events are
        /// raised going back.
        /// </summary>
        private void NavigateBack()
        {
            if (BreadCrumbsToolStrip.Items.Count > 1)
            {
                BreadCrumbsToolStrip.Items.RemoveAt(BreadCrumbsToolStrip.Items.Count - 1);
                var item = BreadCrumbsToolStrip.Items[BreadCrumbsToolStrip.Items.Count - 1] as ToolStripSplitButton;
                if (item != null)
                {
                    var crumb = item.Tag as BreadCrumb;
                    if (crumb != null)
                    {
                        CurrentCrumb = crumb;
                        LoadCrumbs();
                    }
                }
            }
        }

        /// <summary>
        /// Removes every button after the given one, working from the end so indexes stay valid.
        /// For example, with four buttons and the given one at index 1, indexes 3 and 2 are
        /// removed. If the button is not in the strip, IndexOf gives -1 and all buttons are
        /// removed.
        /// </summary>
        private void RemoveButtonsRight(ToolStripSplitButton button)
        {
            var currentIndex = BreadCrumbsToolStrip.Items.IndexOf(button);
            for (var i = BreadCrumbsToolStrip.Items.Count - 1; i > currentIndex; i--)
            {
                BreadCrumbsToolStrip.Items.RemoveAt(i);
            }
        }

        /// <summary>
        /// Paints one row by hand because the list view is owner-drawn. Selected rows use highlight
        /// colours, the check box (when shown) sits at the left, and the text is placed after it.
        /// </summary>
        private void DrawItem(Graphics g, ListViewItem item, bool expandableChildren)
        {
            var textColor = SystemColors.WindowText;
            var backColor = Color.White;
            if (item.Selected)
            {
                textColor = SystemColors.HighlightText;
                backColor = SystemColors.MenuHighlight;
            }

            if (DisplayCheckBoxes)
            {
                var state = item.Checked ? CheckBoxState.CheckedNormal : CheckBoxState.UncheckedNormal;
                CheckBoxRenderer.DrawCheckBox(g, GetCheckBoxBounds(item).Location, state);
            }
            TextRenderer.DrawText(g, item.Text, item.Font, GetTextBounds(item), textColor, backColor,
                TextFormatFlags.TextBoxControl);
            if (item.Selected && expandableChildren)
            {
                // Overwrite the sub item expansion arrow, so it is highlighted correctly
                DrawExpansionArrow(g, item);
            }
        }

        private void DrawExpansionArrow(Graphics g, ListViewItem item)
        {
            var crumb = (BreadCrumb)item.Tag;
            if (crumb != null)
            {
                g.DrawImage(FrameworkResources.SilverRightArrowImage, GetExpansionArrowLocation(item));
            }
        }

        /// <summary>
        /// Places the arrow image 4 pixels right of the measured end of the text and 4 pixels below
        /// the row top. For example, text starting at x 20 and 60 pixels wide puts it at (84, top +
        /// 4).
        /// </summary>
        private Point GetExpansionArrowLocation(ListViewItem item)
        {
            var textBounds = GetTextBounds(item);
            var textSize = TextRenderer.MeasureText(item.Text, item.Font);
            return new Point(textBounds.Left + textSize.Width + 4, textBounds.Top + 4);
        }

        /// <summary>
        /// Click area for the arrow, built from the same point as GetExpansionArrowLocation so that
        /// clicks line up with the drawing; a change to one must be mirrored in the other. A
        /// 10-wide, row-high box is grown by ExpansionArrowSize on each side, e.g. (84, 4, 10, 17)
        /// becomes (76, -4, 26, 33).
        /// </summary>
        private Rectangle GetExpansionArrowBounds(ListViewItem item)
        {
            var textBounds = GetTextBounds(item);
            var textSize = TextRenderer.MeasureText(item.Text, item.Font);
            var bounds = new Rectangle(textBounds.Left + textSize.Width + 4, textBounds.Top + 4, 10, textBounds.Height);
            bounds.Inflate(ExpansionArrowSize, ExpansionArrowSize);
            return bounds;
        }

        /// <summary>
        /// With check boxes on, the text starts after the check box bounds, whose width already
        /// includes padding; the rectangle keeps the full row width.
        /// </summary>
        private Rectangle GetTextBounds(ListViewItem item)
        {
            if (DisplayCheckBoxes)
            {
                var checkBounds = GetCheckBoxBounds(item);
                return new Rectangle(item.Bounds.X + checkBounds.Width, item.Bounds.Y, item.Bounds.Width,
                    item.Bounds.Height);
            }
            return item.Bounds;
        }

        /// <summary>
        /// Glyph size plus CheckBoxPadding on each side, offset by CheckBoxPadding from the row
        /// corner. For example, a 13 by 13 glyph yields a 17 by 17 box at (X + 2, Y + 2). A
        /// Graphics is created and disposed on each call, and this runs during every row paint.
        /// </summary>
        private Rectangle GetCheckBoxBounds(ListViewItem item)
        {
            using (var g = CreateGraphics())
            {
                var glyphSize = CheckBoxRenderer.GetGlyphSize(g, CheckBoxState.CheckedNormal);
                return new Rectangle(item.Bounds.X + CheckBoxPadding, item.Bounds.Y + CheckBoxPadding,
                    glyphSize.Width + CheckBoxPadding + CheckBoxPadding,
                    glyphSize.Height + CheckBoxPadding + CheckBoxPadding);
            }
        }

        #endregion

        #region Events methods

        /// <summary>
        /// Jumps back to an earlier level: buttons to the right of the clicked one are dropped and
        /// its crumb is relisted without raising expand events. The clicked button stays last, so
        /// no new button is added.
        /// </summary>
        private void BreadCrumb_ButtonClick(object sender, EventArgs e)
        {
            var button = sender as ToolStripSplitButton;
            if (button != null)
            {
                RemoveButtonsRight(button);

                var crumb = button.Tag as BreadCrumb;
                if (crumb != null)
                {
                    CurrentCrumb = crumb;
                    LoadCrumbs();
                }
            }
        }

        /// <summary>
        /// Picking a child from a button's menu first trims the trail to that button, then goes
        /// forward, which appends a button for the child. The menu lists only children with
        /// ExpandableChildren, so NavigateForward's check passes.
        /// </summary>
        private void BreadCrumb_DropDownItemClicked(object sender, ToolStripItemClickedEventArgs e)
        {
            var parentButton = sender as ToolStripSplitButton;
            var crumb = e.ClickedItem.Tag as BreadCrumb;
            if (crumb != null)
            {
                RemoveButtonsRight(parentButton);
                NavigateForward(crumb);
            }
        }

        /// <summary>
        /// Builds the menu afresh each time it opens, from those of the crumb's children that have
        /// ExpandableChildren, so it reflects changes made since it was last opened. The control's
        /// Load event also calls this with the control as sender; the cast then gives null and
        /// nothing happens.
        /// </summary>
        private void BreadCrumb_DropDownOpening(object sender, EventArgs e)
        {
            var button = sender as ToolStripSplitButton;
            if (button != null)
            {
                button.DropDownItems.Clear();
                var crumb = button.Tag as BreadCrumb;
                if (crumb != null)
                {
                    foreach (var item in crumb.Crumbs)
                    {
                        if (item.ExpandableChildren)
                        {
                            var menuItem = new ToolStripMenuItem(item.Caption)
                            {
                                Tag = item,
                                ToolTipText = string.Format(StringResources.BreadCrumbMenuItemTooltip, item.Caption)
                            };
                            button.DropDownItems.Add(menuItem);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Only a left double-click on an item whose tag is a crumb raises Add.
        /// </summary>
        private void CrumbsListView_MouseDoubleClick(object sender, MouseEventArgs e)
        {
            if (e.Button == MouseButtons.Left)
            {
                var item = CrumbsListView.HitTest(e.X, e.Y).Item;
                if (item != null)
                {
                    var brumb = item.Tag as BreadCrumb;
                    if (brumb != null)
                    {
                        OnAdd(e);
                    }
                }
            }
        }

        /// <summary>
        /// Keeps the single column as wide as the list so that rows span the client area.
        /// </summary>
        private void CrumbsListView_Resize(object sender, EventArgs e)
        {
            CrumbsListView.Columns[0].Width = CrumbsListView.ClientRectangle.Width;
        }

        /// <summary>
        /// Also wired to the tool strip and to the control itself, but it always acts on the list
        /// view's selection and ignores keys when nothing is selected. Left and Right are marked
        /// handled and focus the newly selected item after the list reloads. Ctrl+A selects every
        /// item only when MultiSelect is on.
        /// </summary>
        private void CrumbsListView_KeyDown(object sender, KeyEventArgs e)
        {
            if (CrumbsListView.SelectedItems.Count > 0)
            {
                var selectedCrumb = CrumbsListView.SelectedItems[0].Tag as BreadCrumb;
                switch (e.KeyCode)
                {
                    case Keys.Left:
                    {
                        NavigateBack();
                        e.Handled = true;
                        if (CrumbsListView.SelectedItems.Count > 0)
                        {
                            CrumbsListView.SelectedItems[0].Focused = true;
                        }
                    }
                        break;
                    case Keys.Right:
                    {
                        NavigateForward(selectedCrumb);
                        if (CrumbsListView.SelectedItems.Count > 0)
                        {
                            CrumbsListView.SelectedItems[0].Focused = true;
                        }
                        e.Handled = true;
                    }
                        break;
                    case Keys.A:
                    {
                        if (e.Control && MultiSelect)
                        {
                            foreach (ListViewItem item in CrumbsListView.Items)
                            {
                                item.Selected = true;
                            }
                        }
                    }
                        break;
                }
            }
        }

        private void CrumbsListView_SelectedIndexChanged(object sender, EventArgs e)
        {
            OnSelectedCrumbChanged(e);
        }

        /// <summary>
        /// Copies the new check state into the crumb before raising CrumbChecked, so handlers see
        /// the updated Checked value.
        /// </summary>
        private void CrumbsListView_ItemChecked(object sender, ItemCheckedEventArgs e)
        {
            var brumb = e.Item.Tag as BreadCrumb;
            if (brumb != null)
            {
                brumb.Checked = e.Item.Checked;
                OnCrumbChecked(new BreadCrumbEventArgs(brumb));
            }
        }

        /// <summary>
        /// A null or empty label is cancelled here because the Caption setter would throw on it; a
        /// cancelled edit leaves both the item text and the crumb unchanged.
        /// </summary>
        private void CrumbsListView_AfterLabelEdit(object sender, LabelEditEventArgs e)
        {
            if (string.IsNullOrEmpty(e.Label))
            {
                e.CancelEdit = true;
                return;
            }
            var brumb = CrumbsListView.Items[e.Item].Tag as BreadCrumb;
            if (brumb != null)
            {
                brumb.Caption = e.Label;
                OnCrumbCaptionChanged(new BreadCrumbEventArgs(brumb));
            }
        }

        private void CrumbsListView_DrawItem(object sender, DrawListViewItemEventArgs e)
        {
            // The back colour is set before DrawBackground so the background matches the highlight
            // that DrawItem uses behind the text.
            e.Item.BackColor = e.Item.Selected ? SystemColors.MenuHighlight : Color.White;
            e.DrawBackground();
            // Every item must carry a BreadCrumb tag, as LoadCrumbs ensures, because the cast
            // result is dereferenced.
            var item = (BreadCrumb)e.Item.Tag;
            DrawItem(e.Graphics, e.Item, item.ExpandableChildren);
        }

        /// <summary>
        /// In details view the list view also raises DrawSubItem for the single column, so the same
        /// painting is repeated here.
        /// </summary>
        private void CrumbsListView_DrawSubItem(object sender, DrawListViewSubItemEventArgs e)
        {
            var item = (BreadCrumb)e.Item.Tag;
            DrawItem(e.Graphics, e.Item, item.ExpandableChildren);
        }

        /// <summary>
        /// Left clicks move forward only when they land inside the arrow's enlarged bounds, and
        /// NavigateForward still ignores crumbs without ExpandableChildren. Right clicks select the
        /// row under the pointer before CrumbRightClicked is raised.
        /// </summary>
        private void CrumbsListView_MouseClick(object sender, MouseEventArgs e)
        {
            if (e.Button == MouseButtons.Left)
            {
                var item = CrumbsListView.HitTest(e.X, e.Y).Item;
                var brumb = item?.Tag as BreadCrumb;

                if (brumb != null)
                {
                    if (GetExpansionArrowBounds(item).Contains(e.Location))
                    {
                        NavigateForward(brumb);
                    }
                }
            }
            else if (e.Button == MouseButtons.Right)
            {
                ListViewHitTestInfo hit = CrumbsListView.HitTest(e.X, e.Y);
                if (hit.Item != null)
                {
                    hit.Item.Selected = true;
                    var crumb = hit.Item.Tag as BreadCrumb;
                    if (crumb != null)
                    {
                        OnCrumbRightClicked(new BreadCrumbEventArgs(crumb));
                    }
                }
            }
        }

        /// <summary>
        /// Each raiser is virtual so subclasses can intercept it, and each does nothing when no
        /// handler is attached.
        /// </summary>
        protected virtual void OnAdd(EventArgs e)
        {
            Add?.Invoke(this, e);
        }

        protected virtual void OnBeforeExpand(BreadCrumbEventArgs e)
        {
            BeforeExpand?.Invoke(this, e);
        }

        protected virtual void OnAfterExpand(EventArgs e)
        {
            AfterExpand?.Invoke(this, e);
        }

        protected virtual void OnSelectedCrumbChanged(EventArgs e)
        {
            SelectedCrumbChanged?.Invoke(this, e);
        }

        protected virtual void OnCrumbChecked(BreadCrumbEventArgs e)
        {
            CrumbChecked?.Invoke(this, e);
        }

        protected virtual void OnCrumbCaptionChanged(BreadCrumbEventArgs e)
        {
            CrumbCaptionChanged?.Invoke(this, e);
        }

        protected virtual void OnCrumbRightClicked(BreadCrumbEventArgs e)
        {
            CrumbRightClicked?.Invoke(this, e);
        }

        #endregion // Events methods

        #region Clean up

        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        #endregion // Clean up

        #region Auto-generated

        private IContainer components;
        private ListView CrumbsListView;
        private ColumnHeader ItemsColumn;
        private ToolStrip BreadCrumbsToolStrip;

        /// <summary>
        /// Creates the strip and the list view and applies their localised layout from resources.
        /// It makes the list owner-drawn, in details view, with one header-less column, then wires
        /// the handlers. The same KeyDown handler is attached to the list, the strip and the
        /// control.
        /// </summary>
        private void InitializeComponent()
        {
            var resourceManager = new System.ComponentModel.ComponentResourceManager(typeof(BreadCrumbControl));
            BreadCrumbsToolStrip = new System.Windows.Forms.ToolStrip();
            CrumbsListView = new System.Windows.Forms.ListView();
            ItemsColumn = new System.Windows.Forms.ColumnHeader();
            this.SuspendLayout();

            resourceManager.ApplyResources(BreadCrumbsToolStrip, "BreadCrumbsToolStrip");
            BreadCrumbsToolStrip.BackColor = SystemColors.Control;
            BreadCrumbsToolStrip.GripStyle = ToolStripGripStyle.Hidden;
            BreadCrumbsToolStrip.Name = "BreadCrumbsToolStrip";
            BreadCrumbsToolStrip.KeyDown += CrumbsListView_KeyDown;

            // 
            // CrumbsListView
            // 
            resourceManager.ApplyResources(CrumbsListView, "CrumbsListView");
            CrumbsListView.Columns.AddRange(new System.Windows.Forms.ColumnHeader[]{ItemsColumn});
            CrumbsListView.FullRowSelect = true;
            CrumbsListView.HeaderStyle = System.Windows.Forms.ColumnHeaderStyle.None;
            CrumbsListView.HideSelection = false;
            CrumbsListView.MultiSelect = false;
            CrumbsListView.Name = "CrumbsListView";
            CrumbsListView.OwnerDraw = true;
            CrumbsListView.UseCompatibleStateImageBehavior = false;
            CrumbsListView.View = System.Windows.Forms.View.Details;
            CrumbsListView.MouseDoubleClick += CrumbsListView_MouseDoubleClick;
            CrumbsListView.Resize += CrumbsListView_Resize;
            CrumbsListView.ItemChecked += CrumbsListView_ItemChecked;
            CrumbsListView.MouseClick += CrumbsListView_MouseClick;
            CrumbsListView.DrawItem += CrumbsListView_DrawItem;
            CrumbsListView.AfterLabelEdit += CrumbsListView_AfterLabelEdit;
            CrumbsListView.SelectedIndexChanged += CrumbsListView_SelectedIndexChanged;
            CrumbsListView.KeyDown += CrumbsListView_KeyDown;
            CrumbsListView.DrawSubItem += CrumbsListView_DrawSubItem;
            // 
            // ItemsColumn
            // 
            resourceManager.ApplyResources(ItemsColumn, "ItemsColumn");
            // 
            // BreadCrumbControl
            // 
            resourceManager.ApplyResources(this, "$this");
            AutoScaleMode = AutoScaleMode.Font;
            Controls.Add(CrumbsListView);
            Controls.Add(BreadCrumbsToolStrip);
            Name = "BreadCrumbControl";
            Load += BreadCrumb_DropDownOpening;
            KeyDown += CrumbsListView_KeyDown;
            ResumeLayout(false);
        }
        #endregion // Auto-generated

    }
}
