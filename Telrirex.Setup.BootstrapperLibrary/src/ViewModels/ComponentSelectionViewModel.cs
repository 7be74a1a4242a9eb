/*
 * Builds a two-group tree of client and server component nodes from the bundle's package list, and
 * lets the installation type choose which groups are valid and which children start checked.
 * Components must be filled before AvailableComponentItems is first read, because building the
 * tree looks packages up by name and stores the two group nodes as a side effect. The constructor
 * keeps that order. UpdateComponentsRequestedState later copies check states from the valid groups
 * back onto each package's RequestedState.
 */
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using Telrirex.Setup.BootstrapperLibrary.Models;
using Telrirex.Setup.BootstrapperLibrary.Resources;
using GartaDex;
using Microsoft.Tools.WindowsInstallerXml.Bootstrapper;

namespace Telrirex.Setup.BootstrapperLibrary.ViewModels
{
    [System.Reflection.Obfuscation(Exclude = true)]
    class ComponentSelectionViewModel : PageViewModelBase
    {
        /// <summary>
        /// Built once by GetAvailableComponents on first read.
        /// </summary>
        private ObservableCollection<ComponentItemViewModel> myAvailableComponents;

        /// <summary>
        /// The groups the current installation type allows; lookups default to this collection.
        /// </summary>
        private ObservableCollection<ComponentItemViewModel> myValidComponents;

        private List<Component> myComponents;

        public List<Component> Components
        {
            get
            {
                return this.myComponents ??
                       (this.myComponents = new List<Component>());
            }
        }

        public ObservableCollection<ComponentItemViewModel> AvailableComponentItems
        {
            get
            {
                return this.myAvailableComponents ??
                       (this.myAvailableComponents = this.GetAvailableComponents());
            }
        }

        public ObservableCollection<ComponentItemViewModel> ValidComponentItems
        {
            get
            {
                return this.myValidComponents ??
                       (this.myValidComponents = new ObservableCollection<ComponentItemViewModel>());
            }
        }

        /// <summary>
        /// Set to Unknown in the constructor, so the HasValue test in SetInstallationType only
        /// matters before that.
        /// </summary>
        private ViewModels.InstallationType? InstallationType { get; set; }

        private ComponentItemViewModel ClientComponentsItem { get; set; }

        private ComponentItemViewModel ServerComponentsItem { get; set; }

        public override bool IsNextEnabled
        {
            get
            {
                // Searches the whole tree, including groups not currently valid; a mixed group
                // counts only through a checked child.
                return this.AnyComponentSelected(this.AvailableComponentItems);
            }
        }

        public ComponentSelectionViewModel(string headerText, IEnumerable<Component> components)
            : base(headerText)
        {
            this.Components.AddRange(components);
            this.InstallationType = ViewModels.InstallationType.Unknown;
            // Both groups start valid until an installation type is chosen.
            this.ValidComponentItems.AddRange(this.AvailableComponentItems);
            this.IsRequiredFieldsTagVisible = false;
        }

        public void SetInstallationType(ViewModels.InstallationType installationType)
        {
            // Choosing the same type again leaves the user's checks untouched.
            if (!this.InstallationType.HasValue || this.InstallationType.Value != installationType)
            {
                this.InstallationType = installationType;
                this.ValidComponentItems.Clear();


                // Unchecking a group pushes false to all its children, so every node starts
                // cleared.
                this.AvailableComponentItems.ForEach(c => c.IsChecked = false);

                switch (this.InstallationType)
                {
                    case ViewModels.InstallationType.AllComponents:
                        this.ValidComponentItems.Add(this.ClientComponentsItem);
                        this.ValidComponentItems.Add(this.ServerComponentsItem);

                        // Children are set one by one, and each group recomputes to true from
                        // them.
                        this.ClientComponentsItem.Children.ForEach(c => c.IsChecked = true);
                        this.ServerComponentsItem.Children.ForEach(c => c.IsChecked = true);
                        break;
                    case ViewModels.InstallationType.ClientComponents:
                        this.ValidComponentItems.Add(this.ClientComponentsItem);
                        // Only the Excel add-in ends up checked. With three client children, the
                        // group becomes null (mixed). If the add-in is the only child, the group
                        // becomes true.
                        this.ClientComponentsItem.Children.ForEach(c => c.IsChecked = c.DisplayName == "Jet Excel Add-In");
                        break;
                    case ViewModels.InstallationType.ServerComponents:
                        this.ValidComponentItems.Add(this.ServerComponentsItem);
                        this.ServerComponentsItem.Children.ForEach(c => c.IsChecked = true);
                        // Any other type, including Unknown, adds no group, so ValidComponentItems
                        // stays empty.
                        break;
                }
            }
        }

        public bool ComponentSelectedForInstall(string componentCaption)
        {
            var component = this.FindComponent(componentCaption);
            // Searches only the valid groups. A component that is checked but already Present
            // gives false, as does a mixed or hidden one.
            if (component != null && component.IsChecked.HasValue && component.IsChecked.Value && !component.IsInstalled())
            {
                return true;
            }

            return false;
        }

        public void UpdateComponentsRequestedState()
        {
            foreach (var c in this.Components)
            {
                // Matches the package's DisplayName against node names in the valid groups only.
                var caption = this.FindComponent(c.DisplayName, this.ValidComponentItems);
                if (caption == null)
                {
                    // Packages outside the valid groups are left out of the request.
                    c.RequestedState = RequestState.None;
                    continue;
                }

                // A null state leaves the package's previous RequestedState as it was.
                if (caption.IsChecked.HasValue)
                {
                    c.RequestedState = caption.IsChecked.Value ? RequestState.Present : RequestState.Absent;
                }
            }
        }

        public void RemoveAdminConsoleComponent()
        {
            var analyticsCaption = this.ClientComponentsItem.Children.FirstOrDefault(c => c.DisplayName == "Jet Administration Console");
            // If no such child exists, nothing changes.
            if (analyticsCaption != null)
            {
                this.ClientComponentsItem.Children.Remove(analyticsCaption);
            }
        }

        public void AddAdminConsoleComponent(bool setIsChecked = false)
        {
            // First throws when the bundle has no package with this name.
            var jetAdminConsole = this.Components.First(c => c.Name == "JetAdministrationConsole");
            if (!this.ClientComponentsItem.Children.Any(c => c.DisplayName == "Jet Administration Console"))
            {
                // Starts checked when the caller asks for it or the package is already installed.
                var isChecked = setIsChecked || jetAdminConsole.State == Microsoft.Tools.WindowsInstallerXml.Bootstrapper.PackageState.Present;
                // The node constructor recomputes the client group with this child counted before
                // Add places it in Children.
                this.ClientComponentsItem.Children.Add(new ComponentItemViewModel("Jet Administration Console", string.Format(BootstrapperResources.JetAdministrationConsoleDescriptionV2, "Jet Administration Console", "PrinoRio"), this.ClientComponentsItem, jetAdminConsole, isChecked));
            }
        }

        private ObservableCollection<ComponentItemViewModel> GetAvailableComponents()
        {
            var result = new ObservableCollection<ComponentItemViewModel>();

            this.ClientComponentsItem = new ComponentItemViewModel(BootstrapperResources.ClientComponentsCaption);

            // The Excel add-in is optional and matched by name prefix; the packages found with
            // First below must exist.
            var jetExcelAddIn = this.Components.FirstOrDefault(c => c.Name.StartsWith("JetExcelAddIn"));
            if (jetExcelAddIn != null)
            {
                this.ClientComponentsItem.Children.Add(new ComponentItemViewModel("Jet Excel Add-In", string.Format(BootstrapperResources.JetExcelAddInDescriptionV2, "Jet Excel Add-In"), this.ClientComponentsItem, jetExcelAddIn, jetExcelAddIn.State == Microsoft.Tools.WindowsInstallerXml.Bootstrapper.PackageState.Present));
            }

            // Relies on ClientComponentsItem being assigned just above; the admin console becomes
            // the second client child.
            this.AddAdminConsoleComponent();

            var jetDashboardBuilder = this.Components.First(c => c.Name == "JetDashboardBuilder");
            this.ClientComponentsItem.Children.Add(new ComponentItemViewModel("Jet Dashboard Builder", string.Format(BootstrapperResources.JetDashboardBuilderDescriptionV2, "Jet Dashboard Builder", "Jet Hub"), this.ClientComponentsItem, jetDashboardBuilder, jetDashboardBuilder.State == Microsoft.Tools.WindowsInstallerXml.Bootstrapper.PackageState.Present));

            result.Add(this.ClientComponentsItem);

            this.ServerComponentsItem = new ComponentItemViewModel(BootstrapperResources.ServerComponentsCaption);

            var serviceTier = this.Components.First(c => c.Name == "PrinoRio");
            this.ServerComponentsItem.Children.Add(new ComponentItemViewModel("PrinoRio", string.Format(BootstrapperResources.PrinoRioDescriptionV2, "PrinoRio", "Jet Hub", "BelroTia"), this.ServerComponentsItem, serviceTier, serviceTier.State == Microsoft.Tools.WindowsInstallerXml.Bootstrapper.PackageState.Present));

            var webPortal = this.Components.First(c => c.Name == "JetWebPortal");
            this.ServerComponentsItem.Children.Add(new ComponentItemViewModel("Jet Hub", string.Format(BootstrapperResources.JetWebPortalDescriptionV2, "Jet Hub"), this.ServerComponentsItem, webPortal, webPortal.State == Microsoft.Tools.WindowsInstallerXml.Bootstrapper.PackageState.Present));

            result.Add(this.ServerComponentsItem);
            return result;
        }

        private bool AnyComponentSelected(IEnumerable<ComponentItemViewModel> components)
        {
            if (components == null)
            {
                return false;
            }

            // Materialized once so the two Any passes below do not enumerate the source twice.
            var componentItemViewModels = components as ComponentItemViewModel[] ?? components.ToArray();
            // Checks this level first, then recurses depth-first into each node's children.
            return componentItemViewModels.Any(c => c.IsChecked.HasValue && c.IsChecked.Value) ||
                   componentItemViewModels.Any(c => this.AnyComponentSelected(c.Children));
        }

        private ComponentItemViewModel FindComponent(string displayName, IEnumerable<ComponentItemViewModel> componentItems = null)
        {
            if (componentItems == null)
            {
                componentItems = this.ValidComponentItems;
            }
            // Depth-first search in which the first node with a matching name wins, at any depth.
            foreach (var component in componentItems)
            {
                if (component.DisplayName == displayName)
                {
                    return component;
                }

                if (component.Children.Any())
                {
                    var result = this.FindComponent(displayName, component.Children);
                    if (result != null)
                    {
                        return result;
                    }
                }
            }

            return null;
        }
    }
}
