/*
 * Offers a fixed choice of three installation types, client, server or all components, and tracks
 * which one is selected. Next is enabled only while a selection exists, and the first entry is
 * preselected when the page is built.
 */
using System.Collections.ObjectModel;
using System.Reflection;

using Telrirex.Setup.BootstrapperLibrary.Resources;

namespace Telrirex.Setup.BootstrapperLibrary.ViewModels
{
    [Obfuscation(Exclude = true)]
    internal class InstallationTypeViewModel : PageViewModelBase
    {
        #region Variables

        InstallationTypeItem myInstallationType;
        readonly ObservableCollection<InstallationTypeItem> myInstallationTypes;

        #endregion

        #region Properties

        public InstallationTypeItem CurrentInstallationType
        {
            get
            {
                return myInstallationType;
            }
            set
            {
                if (myInstallationType != value)
                {
                    myInstallationType = value;
                    OnPropertyChanged("CurrentInstallationType");
                    // IsNextEnabled is derived from the selection, so it is announced with it.
                    OnPropertyChanged("IsNextEnabled");
                }
            }
        }

        public ObservableCollection<InstallationTypeItem> InstallationTypes
        {
            get
            {
                return myInstallationTypes;
            }
        }

        public override bool IsNextEnabled
        {
            get
            {
                return CurrentInstallationType != null;
            }
        }

        #endregion

        #region Constructor

        public InstallationTypeViewModel(string headerText)
            : base(headerText)
        {
            // The list is fixed at construction; the readonly field keeps the same collection
            // instance for the life of the page.
            myInstallationTypes = new ObservableCollection<InstallationTypeItem>
                                  {
                                      new InstallationTypeItem(InstallationType.ClientComponents, BootstrapperResources.ClientComponentsCaption, string.Format(BootstrapperResources.ClientComponentsDescriptionV2, "Telrirex Excel Add-In", "Telrirex Dashboard Builder")),
                                      new InstallationTypeItem(InstallationType.ServerComponents, BootstrapperResources.ServerComponentsCaption, string.Format(BootstrapperResources.ServerComponentsDescriptionV2, "Telrirex Service Tier", "Telrirex Hub")),
                                      new InstallationTypeItem(InstallationType.AllComponents, BootstrapperResources.AllComponentsCaption, BootstrapperResources.AllComponentsDescription)
                                  };
            // Preselects ClientComponents, so Next is enabled from the start.
            CurrentInstallationType = myInstallationTypes[0];
            IsRequiredFieldsTagVisible = false;
        }

        #endregion
    }

    /// <summary>
    /// One selectable option. Private setters mean its values are fixed by the constructor.
    /// </summary>
    [Obfuscation(Exclude = true)]
    internal class InstallationTypeItem
    {
        public InstallationType Type { get; private set; }

        public string DisplayName { get; private set; }

        public string Description { get; private set; }

        public InstallationTypeItem(InstallationType type, string displayName, string description)
        {
            Type = type;
            DisplayName = displayName;
            Description = description;
        }
    }
}
