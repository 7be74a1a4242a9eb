/*
 * Models one node of a navigable tree. Each crumb keeps a caption that can never be empty, an
 * optional Tag payload, a link to its Parent and a collection of child Crumbs. It also carries
 * flags that the breadcrumb control reads to decide bolding, forward navigation and check state.
 * Equality walks up the parent chain and compares tag, caption, children and Expandable. The hash
 * uses only parent, tag and caption, so equal crumbs always hash alike.
 */
using System;

namespace Telrirex.Framework.Forms
{
    internal class BreadCrumb
    {
        #region Properties

        public BreadCrumb Parent { get; set; }

        public object Tag { get; set; }

        /// <summary>
        /// Backing field for Caption; both the constructor and the setter reject null and empty
        /// values.
        /// </summary>
        private string myCaption;

        public string Caption
        {
            get
            {
                return myCaption;
            }
            set
            {
                if (string.IsNullOrEmpty(value))
                {
                    throw new ArgumentNullException();
                }
                myCaption = value;
            }
        }

        public BreadCrumbCollection Crumbs { get; private set; }

        public bool Expandable { get; set; }

        public bool ExpandableChildren { get; set; }

        public bool Checked { get; set; }

        #endregion // Properties

        #region Constructors

        /// <summary>
        /// Parent may be null for a root crumb; the child collection always starts empty.
        /// </summary>
        public BreadCrumb(string caption, BreadCrumb parent)
        {
            if (string.IsNullOrEmpty(caption))
            {
                throw new ArgumentNullException("caption");
            }
            Caption = caption;
            Parent = parent;
            Crumbs = new BreadCrumbCollection();
        }

        #endregion // Constructors

        #region Public methods

        public override bool Equals(object obj)
        {
            if (obj == null || GetType() != obj.GetType())
            {
                return false;
            }

            var other = (BreadCrumb)obj;

            // The XOR is true when exactly one side has a parent, so a root never equals a
            // non-root; when both have one, the comparison recurses up the chain.
            if (Parent == null ^ other.Parent == null)
            {
                return false;
            }
            if (Parent != null && !Parent.Equals(other.Parent))
            {
                return false;
            }

            if (Tag == null ^ other.Tag == null)
            {
                return false;
            }
            if (Tag != null && !Tag.Equals(other.Tag))
            {
                return false;
            }

            if (!string.Equals(Caption, other.Caption))
            {
                return false;
            }

            // Delegates to the collection's own Equals.
            if (!Crumbs.Equals(other.Crumbs))
            {
                return false;
            }

            if (Expandable != other.Expandable)
            {
                return false;
            }

            return true;
        }

        /// <summary>
        /// Combines the parent chain, Tag and Caption. Checked and ExpandableChildren are left out
        /// of both Equals and this hash. Changing Caption, as list view label editing does, changes
        /// the hash.
        /// </summary>
        public override int GetHashCode()
        {
            return 0 ^ (Parent == null ? 0 : Parent.GetHashCode())
                     ^ (Tag == null ? 0 : Tag.GetHashCode())
                     ^ Caption.GetHashCode();
        }

        #endregion // Public methods
    }
}
