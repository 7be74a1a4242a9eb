/*
 * Holds one node of a tri-state checkbox tree of installable packages, where null means mixed.
 * Setting IsChecked pushes a true or false value down to every descendant, then walks upward so
 * that each ancestor recomputes its state from its children. A node may carry a bundle package,
 * and IsInstalled reports whether that package is already present.
 */
using System.Collections.Generic;
using Telrirex.Setup.BootstrapperLibrary.Models;

namespace Telrirex.Setup.BootstrapperLibrary.ViewModels
{
    [System.Reflection.Obfuscation(Exclude = true)]
    class ComponentItemViewModel : PropertyNotifyBase
    {
        /// <summary>
        /// Null on a group node means its children disagree.
        /// </summary>
        private bool? myIsChecked;
        private List<ComponentItemViewModel> myChildren;

        public string DisplayName { get; private set; }

        public string Description { get; private set; }

        public bool? IsChecked
        {
            get
            {
                return this.myIsChecked;
            }

            set
            {
                // Public setter path: it updates the whole subtree below and then every ancestor
                // up to the root.
                SetIsChecked(value, updateChildren: true, updateParent: true);
            }
        }

        public List<ComponentItemViewModel> Children
        {
            // Created on first read, so Children is never null.
            get { return this.myChildren ?? (this.myChildren = new List<ComponentItemViewModel>()); }
        }

        private ComponentItemViewModel Parent { get; set; }

        private Component Component { get; set; }

        public ComponentItemViewModel(string displayName, string description, ComponentItemViewModel parent, Component component, bool? isChecked)
        {
            this.DisplayName = displayName;
            this.Description = description;
            this.Parent = parent;
            // Set before Component, so the first check-state pass runs with no package attached;
            // the parent is then recomputed with this node, which is not yet in its Children.
            this.SetIsChecked(isChecked, updateChildren: true, updateParent: false);
            this.Parent?.UpdateCheckState(this);
            this.Component = component;
        }

        public ComponentItemViewModel(string displayName)
            : this(displayName, null, null, null, null)
        {
        }

        public bool IsInstalled()
        {
            // Group nodes built without a package always report not installed.
            if (this.Component == null)
            {
                return false;
            }

            return this.Component.State == Microsoft.Tools.WindowsInstallerXml.Bootstrapper.PackageState.Present;
        }

        private void SetIsChecked(bool? value, bool updateChildren, bool updateParent)
        {
            this.myIsChecked = value;

            // A null value is not pushed down, so children keep their own states when a group
            // becomes mixed.
            if (updateChildren && this.IsChecked.HasValue)
            {
                this.Children.ForEach(c => c.SetIsChecked(this.IsChecked, true, false));
            }

            if (updateParent && this.Parent != null)
            {
                this.Parent.UpdateCheckState();
            }

            // Raised on every call, even when the value is unchanged.
            this.OnPropertyChanged("IsChecked");
        }

        /// <summary>
        /// All children equal gives that value; any difference gives null. With no children the
        /// result is null. A child being built, not yet in Children, is counted as the last one.
        /// </summary>
        private void UpdateCheckState(ComponentItemViewModel newChild = null)
        {
            // The copy keeps newChild out of the real Children list, so a later Add does not count
            // it twice.
            var children = newChild == null ? this.Children : new List<ComponentItemViewModel>(this.Children) { newChild };
            var allChildrenCheckBoxRetVal = default(bool?);
            for (var i = 0; i < children.Count; ++i)
            {
                var currentChildCheckBoxRetVal = children[i].IsChecked;
                // The first child sets the baseline; for example, true then false gives null, and
                // true then true gives true.
                if (i == 0)
                {
                    allChildrenCheckBoxRetVal = currentChildCheckBoxRetVal;
                }
                else if (allChildrenCheckBoxRetVal != currentChildCheckBoxRetVal)
                {
                    allChildrenCheckBoxRetVal = null;
                    break;
                }
            }

            // updateChildren false stops the computed value from overwriting the children it came
            // from; updateParent true carries the change on toward the root.
            this.SetIsChecked(allChildrenCheckBoxRetVal, false, true);
        }
    }
}
