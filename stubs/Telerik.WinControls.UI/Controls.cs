// Stand-in for Telerik UI for WinForms' controls (Telerik.WinControls.UI), which are not served: the
// tree view, text box and context menu members the Word add-in's task pane uses, as plain WinForms code.
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;

namespace Telerik.WinControls.UI
{
    public delegate void RadTreeViewEventHandler(object sender, RadTreeViewEventArgs e);

    public class RadTreeViewEventArgs : EventArgs
    {
        public RadTreeViewEventArgs(RadTreeNode node)
        {
            Node = node;
        }

        public RadTreeNode Node { get; }
    }

    public class RadTreeNode
    {
        public RadTreeNode(string text)
        {
            Text = text;
            Nodes = new RadTreeNodeCollection(this);
        }

        public string Text { get; set; }
        public object Tag { get; set; }
        public bool Expanded { get; set; }
        public RadTreeNode Parent { get; internal set; }
        public RadTreeNodeCollection Nodes { get; }
    }

    public class RadTreeNodeCollection : Collection<RadTreeNode>
    {
        private readonly RadTreeNode myOwner;

        internal RadTreeNodeCollection(RadTreeNode owner)
        {
            myOwner = owner;
        }

        protected override void InsertItem(int index, RadTreeNode item)
        {
            item.Parent = myOwner;
            base.InsertItem(index, item);
        }
    }

    public class RadTreeViewElement : RadElement
    {
        public int NodeSpacing { get; set; }
        public float BorderWidth { get; set; }
    }

    public class RadTreeView : RadControl
    {
        private RadTreeNode mySelectedNode;

        public RadTreeView()
        {
            Elements.Add(new RadTreeViewElement());
        }

        /// <summary>
        /// Nothing in this stub raises NodeMouseClick or NodeMouseDoubleClick, and nothing paints
        /// the nodes, unlike Telerik's RadTreeView, which draws its nodes and raises these events
        /// on clicks.
        /// </summary>
        public event RadTreeViewEventHandler NodeMouseClick;
        public event RadTreeViewEventHandler NodeMouseDoubleClick;
        public event RadTreeViewEventHandler SelectedNodeChanged;

        public RadTreeNodeCollection Nodes { get; } = new RadTreeNodeCollection(null);
        /// <summary>
        /// Filter is only stored here, while Telerik's tree view hides the nodes that don't match
        /// it.
        /// </summary>
        public object Filter { get; set; }
        public int SpacingBetweenNodes { get; set; }
        public RadContextMenu RadContextMenu { get; set; }

        public RadTreeNode SelectedNode
        {
            get => mySelectedNode;
            set
            {
                if (mySelectedNode != value)
                {
                    mySelectedNode = value;
                    SelectedNodeChanged?.Invoke(this, new RadTreeViewEventArgs(value));
                }
            }
        }

        public void ExpandAll() => Expand(Nodes, true);

        public void CollapseAll() => Expand(Nodes, false);

        private static void Expand(IEnumerable<RadTreeNode> nodes, bool expanded)
        {
            foreach (RadTreeNode node in nodes)
            {
                node.Expanded = expanded;
                Expand(node.Nodes, expanded);
            }
        }
    }

    public class RadTextBox : RadControl
    {
        public bool Multiline { get; set; }
        public bool WordWrap { get; set; }
    }

    public class RadMenuItem : RadItem
    {
        public RadMenuItem(string text)
        {
            Text = text;
        }
    }

    public class RadContextMenu : Component
    {
        public List<RadItem> Items { get; } = new List<RadItem>();
    }
}
