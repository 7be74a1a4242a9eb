/*
 * Drives the setup wizard for the "BelroTia" edition: it registers the installable components,
 * builds the configuration pages, and decides page by page where Next and Back lead, based on the
 * authentication type, the chosen components and whether the target database already exists. Pages
 * are added in two stages: a fixed opening set in AddPages, then, once components are chosen, a
 * set matched to the selection and ordered by PageOrder. The database handlers record what they
 * find in flags such as DatabaseExists, UseExistingDatabase, DatabaseUpgradeRequired and
 * PerformDatabaseBackup, and PreInstall later reads those flags to back up, upgrade, or create the
 * database before any package runs. One ServiceTier instance is shared by the service, network and
 * database pages and the installer helpers, so values entered on one page are seen everywhere.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.Linq;
using System.Management;
using System.Windows;
using System.Windows.Input;
using System.Windows.Threading;
using TalbeTia.UI.Windows;
using Telrirex.Services;
using Telrirex.Services.Shared;
using Telrirex.Setup.BootstrapperLibrary.Models;
using Telrirex.Setup.BootstrapperLibrary.Resources;
using BelviDor.Migration;
using BelviDor.Accounts.Core.DomainModels;
using BelviDor.Database;
using BelviDor.Database.Entities;
using GartaDex;
using Microsoft.Tools.WindowsInstallerXml.Bootstrapper;
using AuthenticationType = BelviDor.Accounts.Core.DomainModels.AuthenticationType;
using Cursor = System.Windows.Input.Cursor;
using ListView = System.Windows.Controls.ListView;
using Mouse = System.Windows.Input.Mouse;
using MessageBox = System.Windows.MessageBox;

namespace Telrirex.Setup.BootstrapperLibrary.ViewModels
{
    /// <summary>
    /// Wizard view model that adds enterprise components, page routing and database preparation on
    /// top of BootstrapperViewModel, mostly through overrides the base class calls during
    /// navigation and installation.
    /// </summary>
    internal class EnterpriseBootstrapperViewModel : BootstrapperViewModel
    {
        #region Member variables

        /// <summary>
        /// Backing field for the lazily created ServiceTier property; it stays null until that
        /// property is first read.
        /// </summary>
        private Telrirex.Setup.BootstrapperLibrary.Models.ServiceTier myServiceTier;

        /// <summary>
        /// Target passed into the authentication-type-change warning shown by
        /// HandleAuthTypeConfigurationNextPage.
        /// </summary>
        const string ChangeAuthTypeGoLink = "http://go.product-vendor.example/upgradeauthtype";

        #endregion

        #region constructors

        public EnterpriseBootstrapperViewModel(Telrirex.Setup.BootstrapperLibrary.Models.Bundle bundle, Engine engine, LaunchAction launchAction, 
            RelatedOperation relatedOperation) : base(bundle, engine, launchAction, relatedOperation)
        {
            // Starts with every component until the installation type page overrides it in
            // TryMoveNextPage.
            InstallationType = InstallationType.AllComponents;
        }

        #endregion

        #region Properties

        /// <summary>
        /// Edition name this view model reports through the base class override.
        /// </summary>
        protected override string ProductionEdition => "BelroTia";

        private InstallationType InstallationType { get; set; }

        private DbAdminConfigurationViewModel DbAdminConfigurationPage { get; set; }
        
        private AuthTypeConfigurationViewModel AuthTypeConfigurationPage { get; set; }

        private AadClientAppConfigurationViewModel AadClientApplicationConfigurationPage { get; set; }
        
        private ActivationViewModel ActivationPage { get; set; }

        private InstallationTypeViewModel InstallationTypePage { get; set; }

        private ComponentSelectionViewModel ComponentSelectionPage { get; set; }

        private ServiceConfigurationViewModel ServiceConfigurationPage { get; set; }

        private NetworkConnectionConfigurationViewModel NetworkConnectionConfigurationPage { get; set; }

        private DatabaseConfigurationViewModel DatabaseConfigurationPage { get; set; }

        private DistributionGroupConverterViewModel DistributionGroupConverterPage { get; set; }

        private WebComponentsViewModel WebComponentsPage { get; set; }
        
        private ExistingDatabaseConfigurationViewModel ExistingDatabaseConfigurationPage { get; set; }
        
        /// <summary>
        /// Created on first access and then reused, so the service, network and database pages
        /// built in CreatePages all hold the same instance; edits on one page are visible to the
        /// others and to the database helpers.
        /// </summary>
        private ServiceTier ServiceTier => myServiceTier ?? (myServiceTier = new ServiceTier());

        /// <summary>
        /// Set by HandleExistingDatabaseNextPage, cleared by HandleDatabaseConfigurationNextPage,
        /// and read by PreInstall to choose upgrading over creating.
        /// </summary>
        private bool DatabaseUpgradeRequired { get; set; }

        /// <summary>
        /// Copied from the existing-database page when leaving it; PreInstall backs up the database
        /// first when true.
        /// </summary>
        private bool PerformDatabaseBackup { get; set; }

        /// <summary>
        /// True when the existing database has distribution-group users to convert;
        /// PreviousPageIndex uses it to decide whether the converter page was shown.
        /// </summary>
        private bool ConvertGroupUsersRequired { get; set; }

        /// <summary>
        /// True when the installer keeps and upgrades the current database instead of overwriting
        /// it; it changes both page skipping and the post-install procedures.
        /// </summary>
        private bool UseExistingDatabase { get; set; }

        /// <summary>
        /// Records the result of the last database existence check on the database configuration
        /// page.
        /// </summary>
        private bool DatabaseExists { get; set; }

        #endregion

        #region Functions

        /// <summary>
        /// Adds the four edition components with their prerequisite packages before the base adds
        /// its own, so these come first in Components.
        /// </summary>
        protected override void AddComponents(List<Models.Package> packages, List<Models.Package> adomdPrerequisites, Models.Package dotnetcorePrerequisite,
            List<Models.Package> sqlncliPrerequisites)
        {
            Components.Add(new Models.Component("JetAdministrationConsole", "Jet Administration Console", packages, adomdPrerequisites));
            Components.Add(new Models.Component("JetDashboardBuilder", "Jet Dashboard Builder", packages, null));
            // Union merges the ADOMD and SQL native client prerequisite lists and drops any
            // package that appears in both.
            Components.Add(new Models.Component("PrinoRio", "PrinoRio", packages, adomdPrerequisites.Union(sqlncliPrerequisites)));
            // The web portal depends only on the single .NET Core prerequisite package.
            Components.Add(new Models.Component("JetWebPortal", "Jet Hub", packages, new List<Models.Package> { dotnetcorePrerequisite }));
            
            base.AddComponents(packages, adomdPrerequisites, dotnetcorePrerequisite, sqlncliPrerequisites);
        }

        /// <summary>
        /// Builds every page object up front, including ones added to Pages only later, so
        /// navigation handlers can refer to them by reference.
        /// </summary>
        protected override void CreatePages(bool allowModify)
        {
            AuthTypeConfigurationPage = new AuthTypeConfigurationViewModel(BootstrapperResources.AuthTypeConfigurationPageCaption, Engine.StringVariables, RelatedBundleOperation);
            AadClientApplicationConfigurationPage = new AadClientAppConfigurationViewModel(Engine.StringVariables);
            // The lambdas are read each time the db admin page needs them, so it always sees the
            // current SSO choice, authentication type and tenant rather than the values present at
            // construction.
            DbAdminConfigurationPage = new DbAdminConfigurationViewModel(() => AuthTypeConfigurationPage.UseSingleSignOn, () => AuthTypeConfigurationPage.AuthenticationType, () => AadClientApplicationConfigurationPage.TenantId, Engine.StringVariables);
            ActivationPage = new ActivationViewModel(BootstrapperResources.ActivationPageCaption, Engine.StringVariables);
            InstallationTypePage = new InstallationTypeViewModel(BootstrapperResources.InstallationTypeHeader);
            ComponentSelectionPage = new ComponentSelectionViewModel(BootstrapperResources.SelectComponentsHeader, Components);
            ServiceConfigurationPage = new ServiceConfigurationViewModel(string.Format(BootstrapperResources.ServiceTierConfigurationMessageV2, "PrinoRio"), ServiceTier, Engine.StringVariables);
            NetworkConnectionConfigurationPage = new NetworkConnectionConfigurationViewModel(BootstrapperResources.NetworkConnectionSettingsPageCaption, ServiceTier, Engine.StringVariables);
            DatabaseConfigurationPage = new DatabaseConfigurationViewModel(string.Format(BootstrapperResources.DatabaseConfigurationMessageV2, "Jet Services"), ServiceTier, Engine.StringVariables);
            ExistingDatabaseConfigurationPage = new ExistingDatabaseConfigurationViewModel(Engine.StringVariables);
            // The distribution group converter starts with an empty caption and no groups; its
            // groups are filled in by HandleExistingDatabaseNextPage.
            DistributionGroupConverterPage = new DistributionGroupConverterViewModel(string.Empty, string.Format(BootstrapperResources.DistributionGroupConversionMessage, Environment.NewLine), Engine.StringVariables);
            WebComponentsPage = new WebComponentsViewModel(string.Format(BootstrapperResources.JetWebPortalConfigurationMessageV3, "Jet Hub"), Engine.StringVariables);
            
            base.CreatePages(true);
        }

        /// <summary>
        /// Adds only the opening pages. The page order matters because
        /// HandleAuthTypeConfigurationNextPage skips the Azure AD page by adding one to the index,
        /// which assumes that page directly follows the authentication page.
        /// </summary>
        protected override void AddPages()
        {
            Pages.Add(AuthTypeConfigurationPage);
            Pages.Add(AadClientApplicationConfigurationPage);
            Pages.Add(InstallationTypePage);
            Pages.Add(ComponentSelectionPage);
            Pages.Add(DbAdminConfigurationPage);
        }

        /// <summary>
        /// nextPageIndex defaults to the page after the current one; the handlers may move it
        /// further to skip pages. Returning false keeps the user on the current page.
        /// </summary>
        protected override bool TryMoveNextPage(out int nextPageIndex)
        {
            nextPageIndex = Pages.IndexOf(CurrentPage) + 1;

            if (ReferenceEquals(CurrentPage, RestartRequiredPage))
            {
                // check if they want to skip restart
                var dialogResult = JetMessageBox.Show(BootstrapperResources.SkipRestartMessage, JetBootstrapperApplication.View,
                    JetDialogIcon.Warning, null, null, JetBootstrapperApplication.MessageBoxTitle, JetDialogButtons.Yes | JetDialogButtons.No);
                // Yes means the user skips the restart and moves on; No keeps them on the restart
                // page.
                return dialogResult == JetDialogResult.Yes;
            }
            else if (ReferenceEquals(CurrentPage, AuthTypeConfigurationPage))
                return HandleAuthTypeConfigurationNextPage(ref nextPageIndex);
            else if (ReferenceEquals(CurrentPage, AadClientApplicationConfigurationPage))
            {
                // persist the Azure AD client application settings in the bundle variables
                Engine.StringVariables["AadTenantId"] = AadClientApplicationConfigurationPage.TenantId;
                // The client app id and tenant are stored as entered, while the secret is passed
                // through LocalMachineProtect before it is stored.
                Engine.StringVariables["AadClientAppId"] = AadClientApplicationConfigurationPage.ClientApplicationId;
                Engine.StringVariables["AadClientAppSecret"] = ProtectedDataHelper.LocalMachineProtect(AadClientApplicationConfigurationPage.ClientApplicationSecret);
            }
            else if (ReferenceEquals(CurrentPage, NetworkConnectionConfigurationPage))
            {
                // The warning appears only when the URL field is empty and the page is not set to
                // skip it; a non-empty URL passes without a prompt.
                if (!NetworkConnectionConfigurationPage.SkipJetHubUrl && string.IsNullOrEmpty(NetworkConnectionConfigurationPage.JetHubUrl))
                {
                    // if the user doesn't enter a Jet Hub URL and the next button is clicked, then display this message, and unless the user
                    // clicks yes we prevent it navigation to the next page
                    Mouse.OverrideCursor = null;
                    var dialogResult = JetMessageBox.Show(string.Format(BootstrapperResources.JetHubUrlRequiredMessageV2, "Jet Hub"), JetBootstrapperApplication.View,
                        JetDialogIcon.Warning, null, null, JetBootstrapperApplication.MessageBoxTitle, JetDialogButtons.Yes | JetDialogButtons.No);
                    // Yes continues without a URL; No leaves the user on the network page so they
                    // can enter one.
                    return dialogResult == JetDialogResult.Yes;
                }
            }
            else if (ReferenceEquals(CurrentPage, LaunchActionPage))
            {
                // remove the pages after the launch action page
                RemoveRemainingPages();

                // After the trailing pages are removed, Modify goes back through component
                // selection, Uninstall and Repair go straight to progress, and Install adds no
                // page here.
                LaunchAction = LaunchActionPage.Action;
                if (LaunchAction == LaunchAction.Modify)
                    Pages.Add(ComponentSelectionPage);
                else if (LaunchActionPage.Action == LaunchAction.Uninstall || LaunchActionPage.Action == LaunchAction.Repair)
                    Pages.Add(InstallationProgressPage);
            }
            else if (ReferenceEquals(CurrentPage, InstallationTypePage))
            {
                // The chosen type pre-checks the matching components on the selection page that
                // comes next.
                InstallationType = InstallationTypePage.CurrentInstallationType.Type;

                // set the component checkboxes
                ComponentSelectionPage.SetInstallationType(InstallationType);
            }
            else if (ReferenceEquals(CurrentPage, ComponentSelectionPage))
                return TryMoveFromComponentSelectionPage();
            else if (ReferenceEquals(CurrentPage, DatabaseConfigurationPage))
            {
                // check if the service account has access to the server
                if (!ServiceInstallerHelper.ServiceAccountHasAccessToServer(ServiceTier))
                    return false;

                // Runs only after the service account check passes; the handler then probes the
                // database and may move the index past the pages that are not needed.
                return HandleDatabaseConfigurationNextPage(ref nextPageIndex);
            }
            else if (ReferenceEquals(CurrentPage, ExistingDatabaseConfigurationPage))
                return HandleExistingDatabaseNextPage(ref nextPageIndex);
            else if (ReferenceEquals(CurrentPage, DistributionGroupConverterPage))
            {
                // skip the db admin page when not using O365/SSO or when using the existing database
                if (!AuthTypeConfigurationPage.Office365OrSsoSelected || UseExistingDatabase)
                    nextPageIndex = nextPageIndex + 1;
            }
           
            return true;
        }

        protected override int PreviousPageIndex()
        {
            var i = Pages.IndexOf(CurrentPage) - 1;
            // Mirrors the skips made on the way forward, so Back lands on the page the user
            // actually saw. For example, going back from the installation type page puts i on the
            // Azure AD page; without O365 or SSO it drops one more, to the authentication page,
            // matching the +1 skip in HandleAuthTypeConfigurationNextPage.
            if (Pages[i] == DbAdminConfigurationPage)
            {
                // skip the db admin configuration page when it wasn't shown on the way forward
                if (!AuthTypeConfigurationPage.Office365OrSsoSelected && AuthTypeConfigurationPage.AuthenticationType != ServiceAuthenticationType.Unauthenticated)
                    i--;
                else if (UseExistingDatabase && Engine.StringVariables["DatabaseOverwrite"].Equals("False"))
                    i--;
            }

            // The converter page is skipped when it has no groups to display or when no conversion
            // is required, the same condition HandleExistingDatabaseNextPage uses to jump past it.
            if (Pages[i] == DistributionGroupConverterPage &&
                (!DistributionGroupConverterPage.DisplayDistributionGroups.Any() || 
                 !ConvertGroupUsersRequired))
                i--;
            // The existing-database page appears only when the database was found, so it is
            // skipped otherwise.
            if (Pages[i] == ExistingDatabaseConfigurationPage && !DatabaseExists)
                i--;
            if (Pages[i] == AadClientApplicationConfigurationPage && !AuthTypeConfigurationPage.Office365OrSsoSelected)
                i--;
            return i;
        }

        /// <summary>
        /// Runs before packages are applied. Work happens only when PrinoRio is requested: back up
        /// if asked, then either upgrade the existing database or create it. Returning false sends
        /// the user back to the database configuration page with progress reset to Pending.
        /// </summary>
        protected override bool PreInstall()
        {
            var prinoRio = Components.FirstOrDefault(c => c.Name == "PrinoRio");
            // A missing PrinoRio component, or one not requested as Present, skips all database
            // work.
            if (prinoRio != null && prinoRio.RequestedState == RequestState.Present)
            {
                if (PerformDatabaseBackup)
                {
                    // make a backup of the database
                    if (!TryBackupDatabase())
                    {
                        // A failed backup has already been reported by TryBackupDatabase, so the
                        // progress page is reset and the user can change the database settings.
                        InstallationProgressPage.State = InstallationState.Pending;
                        CurrentPage = DatabaseConfigurationPage;
                        return false;
                    }
                }
                
                if (DatabaseUpgradeRequired)
                {
                    Mouse.OverrideCursor = null;
                    // An empty server name or "." is shown in the warning as the local machine
                    // name; the connection itself still uses the original ServiceTier values.
                    var serverName = ServiceTier.DatabaseServer;
                    if (string.IsNullOrEmpty(serverName) || serverName == ".")
                        serverName = Environment.MachineName;

                    var warningMessage = string.Format(BootstrapperResources.DatabaseWillBeUpgradedWarningMessageV2, Environment.NewLine, ServiceTier.DatabaseName, serverName, "BelroTia", "PrinoRio");
                    var result = JetMessageBox.Show(warningMessage,
                        JetBootstrapperApplication.View, JetDialogIcon.Warning, null, null, JetBootstrapperApplication.MessageBoxTitle, JetDialogButtons.Yes | JetDialogButtons.No);
                    if (result == JetDialogResult.Yes)
                    {
                        // if there are distribution groups with users in them, we need to add the users to the user group and domain user
                        if (DistributionGroupConverterPage.DistributionGroups.Any())
                        {
                            // helper method will convert them
                            var groups = DistributionGroupConverterPage.DistributionGroups.ToDictionary(d => d.GroupId,
                                d => new HashSet<long>(d.Users.Select(u => u.UserId)));
                            // Builds a map from group id to the set of its users' ids; permissions
                            // are updated first, then the same map drives the group conversion.
                            // ToDictionary throws if two groups share an id.
                            ServiceInstallerHelper.UpdateUserPermissions(ServiceTier, groups);

                            // now convert the groups
                            ServiceInstallerHelper.ConvertDistributionGroupUsers(ServiceTier, groups);
                        }

                        // upgrade existing database that we are installing to
                        var connectionString = ServiceInstallerHelper.CreateSqlConnectionString(ServiceTier.DatabaseServer, ServiceTier.DatabaseName);
                        // The version returned here is the database version before the upgrade,
                        // which UpgradeDashboards needs along with the bundle version to know
                        // which dashboards to migrate.
                        var originalDbVersion = ServiceDatabaseUtility.UpgradeDatabase(connectionString);

                        if (ServiceInstallerHelper.SetUserGroupDomainIdsRequired)
                            ServiceInstallerHelper.PopulateUserGroupDomainIds(ServiceTier);

                        // upgrade the dashboards in the database
                        ServiceInstallerHelper.UpgradeDashboards(ServiceTier, originalDbVersion, Engine.StringVariables["WixBundleVersion"]);

                        // set the user full names
                        ServiceInstallerHelper.SetUserFullNames(ServiceTier.DatabaseServer, ServiceTier.DatabaseName);
                    }
                    else
                    {
                        // Declining the upgrade warning cancels installation the same way a failed
                        // backup does.
                        InstallationProgressPage.State = InstallationState.Pending;
                        CurrentPage = DatabaseConfigurationPage;
                        return false;
                    }
                }
                else
                {
                    // create the database with entity framework
                    var connectionString = DatabaseConfigurationPage.IsAzureSqlServer ?
                        ServiceInstallerHelper.CreateAzurSqlConnectionString(ServiceTier, true) :
                        ServiceInstallerHelper.CreateSqlConnectionString(ServiceTier.DatabaseServer, ServiceTier.DatabaseName);
                    // The plain SQL or Azure SQL connection string is wrapped into an entity
                    // connection string before the context is opened.
                    connectionString = ServiceDatabaseUtility.CreateEntityConnectionString(connectionString);
                    using (var context = new JetServiceEntities(connectionString))
                    {
                        // Delete runs only when the database exists and the user chose not to
                        // upgrade, because CreateIfNotExists leaves an existing database
                        // untouched. Delete returns false when nothing was deleted, and that
                        // cancels PreInstall.
                        if (!ExistingDatabaseConfigurationPage.PerformDatabaseUpgrade && DatabaseExists)
                        {
                            // instead of using the database.create which cannot create an empty database if there is one already there, we call the db delete & create if not exists
                            if (!context.Database.Delete())
                                return false;
                        }
                        
                        context.Database.CreateIfNotExists();
                    }
                }

                // Done after the database step so the service configuration page reflects the
                // settings of any service already installed on this machine.
                SetPersistedJSTSettings();
            }

            // For one-click installs the base pre-install runs as well, and every upgrade
            // component is forced to Present so it is upgraded even if not chosen here. The base
            // method's return value is not used.
            if (IsOneClickInstall)
            {
                base.PreInstall();
                Components.Where(c => c.IsUpgrade).ForEach(c => c.RequestedState = RequestState.Present);
            }

            return true;
        }

        /// <summary>
        /// Called as each package completes; only the PrinoRio package triggers extra work.
        /// </summary>
        protected override void CompletePackageSetup(Dispatcher dispatcher, string packageId)
        {
            if (packageId == "PrinoRio")
            {
                // The admin model is built before the state checks, from the authentication choice
                // and the db admin page.
                var defaultAdmin = GetDefaultAdminModel();

                var prinoRio = Bundle.Packages.FirstOrDefault(p => p.Id == "PrinoRio");
                // Post-install procedures run only when PrinoRio was requested and was not already
                // present, so a package that was already installed is left alone.
                if (prinoRio != null && prinoRio.RequestedState == RequestState.Present)
                    if (prinoRio.State != PackageState.Present)
                        ServiceInstallerHelper.RunServicePostInstallationProcedures(prinoRio, ServiceTier, dispatcher, UseExistingDatabase, defaultAdmin);
            }
        }

        /// <summary>
        /// Picks an install, repair or remove caption for the component that owns the package;
        /// unknown packages or unhandled actions fall back to the base message.
        /// </summary>
        protected override string GetProgressMessage(LaunchAction action, string packageId)
        {
            var component = FindPackageComponent(packageId);
            if (component != null)
            {
                switch (action)
                {
                    case LaunchAction.Install:
                        // Every component whose name begins with JetExcelAddIn shares one display
                        // name in progress messages.
                        if (component.Name.StartsWith("JetExcelAddIn"))
                            return string.Format(BootstrapperResources.InstallingCaption, "Jet Excel Add-In");
                        return string.Format(BootstrapperResources.InstallingCaption, component.DisplayName);

                    case LaunchAction.Repair:
                        if (component.Name.StartsWith("JetExcelAddIn"))
                            return string.Format(BootstrapperResources.RepairingCaption, "Jet Excel Add-In");
                        return string.Format(BootstrapperResources.RepairingCaption, component.DisplayName);
                    
                    // Modify has no caption of its own: it reuses the Install or Uninstall caption
                    // according to the component's requested state, and breaks to the base message
                    // when neither applies.
                    case LaunchAction.Modify:
                        if (component.RequestedState == RequestState.Present)
                            return GetProgressMessage(LaunchAction.Install, packageId);
                        if (component.RequestedState == RequestState.Absent)
                            return GetProgressMessage(LaunchAction.Uninstall, packageId);
                        break;
                    
                    case LaunchAction.Uninstall:
                        // we're uninstalling
                        if (component.Name.StartsWith("JetExcelAddIn"))
                            return string.Format(BootstrapperResources.RemovingCaption, "Jet Excel Add-In");
                        return string.Format(BootstrapperResources.RemovingCaption, component.DisplayName);
                }
            }

            return base.GetProgressMessage(action, packageId);
        }

        /// <summary>
        /// Walks from the end and stops at the current page, so the current page and every page
        /// before it stay. Index 0 is never removed; if the current page is not found, everything
        /// except index 0 is removed.
        /// </summary>
        private void RemoveRemainingPages()
        {
            // remove pages from the list until we hit the current one
            for (var i = Pages.Count - 1; i > 0; i--)
            {
                if (!ReferenceEquals(Pages[i], CurrentPage))
                    Pages.RemoveAt(i);
                else
                    break;
            }
        }

        /// <summary>
        /// Rebuilds the rest of the wizard each time the user leaves component selection, so going
        /// back and changing the selection replaces the old pages instead of adding duplicates.
        /// </summary>
        private bool TryMoveFromComponentSelectionPage()
        {
            // remove pages from the list until we hit the component selection page, this allows us to go back in the wizard
            RemoveRemainingPages();

            // move component selections into the real component list
            ComponentSelectionPage.UpdateComponentsRequestedState();

            // add all enabled pages to the list
            var pageList = new HashSet<ConfigurationPageViewModelBase>();

            // if we are installing adomd, check if .NET 2.0 is installed, and prompt
            if (Components.Any(c => c.RequestedState == RequestState.Present && c.Prerequisites.Any(p => p.Id.StartsWith("ADOMD.NET"))))
            {
                // A missing .NET Framework 2.0 setup key triggers a warning; answering No keeps
                // the user on the selection page.
                using (var regKey = Microsoft.Win32.Registry.LocalMachine.OpenSubKey(@"SOFTWARE\Microsoft\NET Framework Setup\NDP\v2.0.50727"))
                {
                    if (regKey == null)
                    {
                        var dialogResult = JetMessageBox.Show(string.Format(BootstrapperResources.AdomdRequiresNetFramework20Message, Environment.NewLine), JetBootstrapperApplication.View,
                            JetDialogIcon.Warning, null, null, JetBootstrapperApplication.MessageBoxTitle, JetDialogButtons.Yes | JetDialogButtons.No);
                        if (dialogResult == JetDialogResult.No)
                            return false;
                    }
                }
            }

            // we need activation to connect to jet hub if installing the excel add in or dashboard builder
            if (ComponentSelectionPage.ComponentSelectedForInstall("Jet Excel Add-In") ||
                ComponentSelectionPage.ComponentSelectedForInstall("Jet Dashboard Builder"))
            {
                // Pages are collected in a HashSet, so pages requested by several components, such
                // as activation and network settings, are added only once.
                pageList.Add(ActivationPage);
                pageList.Add(NetworkConnectionConfigurationPage);
            }

            // Runs before the web portal's IIS check, so the network page's required fields match
            // the selection even if that check fails.
            SetNetworkConnectionRequiredFields();

            if (ComponentSelectionPage.ComponentSelectedForInstall("Jet Hub"))
            {
                pageList.Add(NetworkConnectionConfigurationPage);

                // IIS must be installed
                if (ServiceInstallerHelper.IISInstalled() == false)
                    return false;

                pageList.Add(WebComponentsPage);
            }

            if (ComponentSelectionPage.ComponentSelectedForInstall("PrinoRio"))
            {
                pageList.Add(ActivationPage);

                // An activation code is required only for Active Directory authentication when
                // PrinoRio is being installed.
                ActivationPage.IsActivationCodeRequired = AuthTypeConfigurationPage.AuthenticationType == ServiceAuthenticationType.ActiveDirectory;
                   
                pageList.Add(ServiceConfigurationPage);
                pageList.Add(NetworkConnectionConfigurationPage);
                // These five database-related pages are what the index offsets in the database
                // handlers skip over.
                pageList.Add(DatabaseConfigurationPage);
                pageList.Add(ExistingDatabaseConfigurationPage);
                pageList.Add(DistributionGroupConverterPage);
                pageList.Add(DbAdminConfigurationPage);
            }
            else
            {
                // if not installing the service tier, no need for the activation code page
                ActivationPage.IsActivationCodeRequired = false;
            }

            // we need this to come last
            pageList.Add(InstallationProgressPage);

            // add the pages to the page list
            Pages.AddRange(pageList.OrderBy(p => p.PageOrder));

            return true;
        }

        /// <summary>
        /// Clears the network page's three flags, then sets them from the authentication choice and
        /// the selected components, so no earlier pass leaves them set. For example, Claims without
        /// O365 or SSO with only PrinoRio selected requires host and port but no URL.
        /// </summary>
        private void SetNetworkConnectionRequiredFields()
        {
            NetworkConnectionConfigurationPage.IsHostAndPortRequired = false;
            NetworkConnectionConfigurationPage.IsJetHubUrlRequired = false;
            NetworkConnectionConfigurationPage.SkipJetHubUrl = false;
            if (!AuthTypeConfigurationPage.Office365OrSsoSelected)
            {
                // we're not using SSO/0365, so
                if (ComponentSelectionPage.ComponentSelectedForInstall("PrinoRio"))
                {
                    // host and port needed
                    NetworkConnectionConfigurationPage.IsHostAndPortRequired = true;
                }
                // The web portal needs both a URL and host and port when neither O365 nor SSO is
                // used.
                if (ComponentSelectionPage.ComponentSelectedForInstall("Jet Hub"))
                {
                    NetworkConnectionConfigurationPage.IsJetHubUrlRequired = true;
                    NetworkConnectionConfigurationPage.IsHostAndPortRequired = true;
                }
            }
            else if (AuthTypeConfigurationPage.AuthenticationType == ServiceAuthenticationType.ActiveDirectory)
            {
                // needs host, port, and url
                NetworkConnectionConfigurationPage.IsHostAndPortRequired = true;
                NetworkConnectionConfigurationPage.IsJetHubUrlRequired = true;
            }
            else if (AuthTypeConfigurationPage.UseSingleSignOn &&
                     (ComponentSelectionPage.ComponentSelectedForInstall("PrinoRio") ||
                      ComponentSelectionPage.ComponentSelectedForInstall("Jet Hub")))
            {
                // SSO for jet hub and prinorio need host, port, url
                NetworkConnectionConfigurationPage.IsHostAndPortRequired = true;
                NetworkConnectionConfigurationPage.IsJetHubUrlRequired = true;
            }

            // The required-fields marker is shown when at least one field is required.
            NetworkConnectionConfigurationPage.IsRequiredFieldsTagVisible = NetworkConnectionConfigurationPage.IsHostAndPortRequired ||
                                                                            NetworkConnectionConfigurationPage.IsJetHubUrlRequired;
        }

        /// <summary>
        /// Wraps the backup so any failure becomes a message box and a false return instead of an
        /// exception.
        /// </summary>
        private bool TryBackupDatabase()
        {
            try
            {
                ServiceInstallerHelper.BackupDatabase(ServiceTier);
            }
            catch (Exception ex)
            {
                string exMessage;
                // A SQL login failure is reported as the installing user (domain\name) lacking
                // rights on the server; any other error shows its own message.
                if (ex is System.Data.SqlClient.SqlException jex && jex.Number == DatabaseUtility.SqlErrorNumbers.LoginFailed)
                {
                    // login error
                    exMessage = string.Format(BootstrapperResources.InstallingUserMustBeAdminMessageV2,
                        (Environment.UserDomainName + "\\" + Environment.UserName), ServiceTier.DatabaseServer, "PrinoRio");
                }
                else
                    exMessage = ex.Message;
                // The chosen message is embedded in the generic backup-failed text before it is
                // shown.
                exMessage = string.Format(BootstrapperResources.DatabaseBackupFailed, Environment.NewLine, exMessage);
                JetMessageBox.Show(exMessage, JetBootstrapperApplication.View, JetDialogIcon.Error, null, null, JetBootstrapperApplication.MessageBoxTitle);
                return false;
            }

            return true;
        }

        /// <summary>
        /// Handles Next on the existing-database page: it either keeps and upgrades the database or
        /// overwrites it, records the choice in bundle variables and flags, and jumps past pages
        /// that do not apply.
        /// </summary>
        private bool HandleExistingDatabaseNextPage(ref int nextPageIndex)
        {
            // unless we define any of these values, we won't convert the users or upgrade the database
            bool convertGroupUsers;
            bool databaseUpgradeRequired;
            
            ConvertGroupUsersRequired = convertGroupUsers = false;
            // Start from no upgrade, so an earlier choice made on this page does not carry over.
            // The property is written back only after every check passes.
            databaseUpgradeRequired = false;
            PerformDatabaseBackup = ExistingDatabaseConfigurationPage.PerformDatabaseBackup;
            
            // With neither backup nor upgrade chosen, the database will be overwritten with no
            // copy kept, so the user must confirm.
            if (!PerformDatabaseBackup && !ExistingDatabaseConfigurationPage.PerformDatabaseUpgrade)
            {
                var dialogResult = JetMessageBox.Show(BootstrapperResources.DatabaseOverwriteWarningDialogMessage,
                    JetBootstrapperApplication.View, JetDialogIcon.Question, null, null, JetBootstrapperApplication.MessageBoxTitle, JetDialogButtons.YesNo);
                if (dialogResult != JetDialogResult.Yes)
                    return false;
            }

            try
            {
                Mouse.OverrideCursor = Cursors.Wait;
                string error = null;
                // CanUseExistingDatabase runs only when upgrade is chosen; otherwise
                // useExistingDatabase is false, error stays null, and the out values keep their
                // false defaults.
                var useExistingDatabase = ExistingDatabaseConfigurationPage.PerformDatabaseUpgrade && ServiceInstallerHelper.CanUseExistingDatabase(ServiceTier, 
                    out convertGroupUsers, out databaseUpgradeRequired, out error);
                if (useExistingDatabase)
                {
                    // An error reported alongside a usable database still blocks navigation.
                    if (error != null)
                    {
                        JetMessageBox.Show(error, JetBootstrapperApplication.View, JetDialogIcon.Error, null, null, JetBootstrapperApplication.MessageBoxTitle);
                        return false;
                    }

                    // upgrade the existing database
                    Engine.StringVariables["DatabaseCreate"] = "False";
                    if (databaseUpgradeRequired)
                    {
                        Engine.StringVariables["DatabaseOverwrite"] = "False";
                        if (convertGroupUsers)
                        {
                            var groups = ServiceInstallerHelper.ReadDistributionGroupUsers(ServiceTier);
                            if (groups.Any())
                                DistributionGroupConverterPage.SetDistributionGroups(groups);
                        }
                    }
                    
                    // With no groups to show, the index skips the converter page and the db admin
                    // page. For example, from index 7 the next index is 8, and adding 2 gives 10.
                    if (!DistributionGroupConverterPage.DisplayDistributionGroups.Any() || !convertGroupUsers)
                        nextPageIndex = nextPageIndex + 2;

                    UseExistingDatabase = true;
                }
                else
                {
                    if (error != null)
                    {
                        JetMessageBox.Show(error, JetBootstrapperApplication.View, JetDialogIcon.Error, null, null, JetBootstrapperApplication.MessageBoxTitle);
                        return false;
                    }
                    // overwrite database
                    Engine.StringVariables["DatabaseOverwrite"] = "True";
                    Engine.StringVariables["DatabaseCreate"] = "True";
                    UseExistingDatabase = false;
                    // When overwriting, O365/SSO and unauthenticated installs skip only the
                    // converter page (+1) and so land on the db admin page; other types skip both
                    // (+2).
                    if (AuthTypeConfigurationPage.Office365OrSsoSelected || AuthTypeConfigurationPage.AuthenticationType == ServiceAuthenticationType.Unauthenticated)
                    {
                        nextPageIndex = nextPageIndex + 1;
                    }
                    else
                        nextPageIndex = nextPageIndex + 2;
                }

                // Written only after every prompt and check above has passed; an early return
                // leaves DatabaseUpgradeRequired as it was before.
                ConvertGroupUsersRequired = convertGroupUsers;
                DatabaseUpgradeRequired = databaseUpgradeRequired;
            }
            finally
            {
                Mouse.OverrideCursor = null;
            }

            return true;
        }

        /// <summary>
        /// Handles Next on the database configuration page: it resets the existing-database page to
        /// defaults, checks existence and permissions, and decides whether upgrading is allowed.
        /// Navigation stops on any failure.
        /// </summary>
        private bool HandleDatabaseConfigurationNextPage(ref int nextPageIndex)
        {
            // we can perform the backup
            ExistingDatabaseConfigurationPage.PerformDatabaseBackup = true;
            ExistingDatabaseConfigurationPage.PerformDatabaseBackupEnabled = true;

            // we can perform the upgrade
            ExistingDatabaseConfigurationPage.PerformDatabaseUpgrade = true;

            // we wont need to upgrade the database
            DatabaseUpgradeRequired = false;
            PerformDatabaseBackup = false;

            // start off with no. This is needed in case the installing user doesn't have required privileges
            ExistingDatabaseConfigurationPage.CanUpgradeExistingDatabase = false;

            // Groups from an earlier pass are cleared so PreInstall never converts groups read
            // from a different database.
            DistributionGroupConverterPage.DistributionGroups.Clear();
            
            bool databaseExists = false;
            try
            {
                Mouse.OverrideCursor = Cursors.Wait;
                databaseExists = ServiceInstallerHelper.DatabaseExists(ServiceTier);

                var isAzureSql = ServiceInstallerHelper.IsAzureSqlServer(ServiceTier.DatabaseServer);
                // Azure SQL counts as having permission without a check. Otherwise a missing
                // database needs create permission, and an existing one needs alter permission.
                var hasCreateDatabasePermissions = isAzureSql ||
                                                   (!databaseExists ? ServiceInstallerHelper.InstallerHasCreateDatabasePermissions(ServiceTier.DatabaseServer, ServiceTier.DatabaseName) : ServiceInstallerHelper.InstallerHasAlterPermissions(ServiceTier.DatabaseServer, ServiceTier.DatabaseName));
                if (!hasCreateDatabasePermissions)
                {
                    Mouse.OverrideCursor = null;
                    JetMessageBox.Show(BootstrapperResources.InstallingUserInsufficientPrivileges, JetBootstrapperApplication.View, JetDialogIcon.Error,
                        null, null, JetBootstrapperApplication.MessageBoxTitle);
                    // Insufficient privileges mark setup as failed and keep the user on this page.
                    SetupFailed(false);
                    return false;
                }

                if (databaseExists)
                {
                    // the database must be overwritten in the event of an ActiveDirectory install
                    if (AuthTypeConfigurationPage.AuthenticationType == ServiceAuthenticationType.ActiveDirectory)
                    {
                        // The wait cursor is cleared before the dialog and restored afterwards,
                        // since the finally block resets it only once at the end.
                        Mouse.OverrideCursor = null;
                        var dialogResult = JetMessageBox.Show(string.Format(BootstrapperResources.MustOverwriteDatabaseDueToAADMessage, Environment.NewLine),
                            JetBootstrapperApplication.View, JetDialogIcon.Warning, null, null, JetBootstrapperApplication.MessageBoxTitle, JetDialogButtons.YesNo);
                        if (dialogResult != JetDialogResult.Yes)
                            return false;

                        // Forces overwrite: backup is checked but cannot be unchecked, and upgrade
                        // is off.
                        ExistingDatabaseConfigurationPage.CanUpgradeExistingDatabase = false;
                        ExistingDatabaseConfigurationPage.PerformDatabaseBackup = true;
                        ExistingDatabaseConfigurationPage.PerformDatabaseBackupEnabled = false;
                        ExistingDatabaseConfigurationPage.PerformDatabaseUpgrade = false;
                        Mouse.OverrideCursor = Cursors.Wait;
                    }
                    else
                    {
                        // Upgrade is offered only when the existing database has a valid schema
                        // version table.
                        ExistingDatabaseConfigurationPage.CanUpgradeExistingDatabase = ServiceInstallerHelper.ValidSchemaVersionTableExists(ServiceTier.DatabaseServer, ServiceTier.DatabaseName);
                    }
                }

                // Whenever upgrading is not allowed, the upgrade option is turned off so the
                // existing-database page cannot default to it.
                if (!ExistingDatabaseConfigurationPage.CanUpgradeExistingDatabase)
                    ExistingDatabaseConfigurationPage.PerformDatabaseUpgrade = false;
            }
            catch (Exception ex)
            {
                // Any exception during the checks is passed to the helper for reporting, and the
                // user stays on this page.
                ServiceInstallerHelper.HandleException(ex, ServiceTier);
                return false;
            }
            finally
            {
                Mouse.OverrideCursor = null;
            }
            
            if (!databaseExists)
            {
                // a new database will be created
                Engine.StringVariables["DatabaseOverwrite"] = "False";
                Engine.StringVariables["DatabaseCreate"] = "True";
                DatabaseExists = false;
                UseExistingDatabase = false;
                // A new database skips the existing-database and converter pages. O365/SSO and
                // unauthenticated installs then land on db admin (+2); other types skip db admin
                // as well (+3). For example, from index 5 the next index 6 becomes 8 or 9.
                if (AuthTypeConfigurationPage.Office365OrSsoSelected || AuthTypeConfigurationPage.AuthenticationType == ServiceAuthenticationType.Unauthenticated)
                {
                    nextPageIndex = nextPageIndex + 2;
                }
                else
                    nextPageIndex = nextPageIndex + 3;
            }
            else
            {
                DatabaseExists = true;
                // The name is passed on so the existing-database page can show which database was
                // found.
                ExistingDatabaseConfigurationPage.DatabaseName = ServiceTier.DatabaseName;
            }
            return true;
        }

        /// <summary>
        /// Handles Next on the authentication page: it warns about switching to Active Directory
        /// over a related installation, adjusts whether the admin console is offered, and skips the
        /// Azure AD page when it is not needed.
        /// </summary>
        private bool HandleAuthTypeConfigurationNextPage(ref int nextPageIndex)
        {
            // if we are switching to AD and a related bundle is being upgraded or removed, warn about the authentication type change
            if (Bundle.Packages.Any(p => p.RelatedOperation == RelatedOperation.MajorUpgrade ||
                                         p.RelatedOperation == RelatedOperation.MinorUpdate ||
                                         p.RelatedOperation == RelatedOperation.Remove) &&
                AuthTypeConfigurationPage.AuthenticationType == ServiceAuthenticationType.ActiveDirectory)
            {
                Mouse.OverrideCursor = null;
                var dialogResult = JetMessageBox.Show(string.Format(BootstrapperResources.AuthenticationTypeChangeMessage, "Jet", ChangeAuthTypeGoLink, Environment.NewLine),
                    JetBootstrapperApplication.View, JetDialogIcon.Warning, null, null, JetBootstrapperApplication.MessageBoxTitle, JetDialogButtons.YesNo);
                if (dialogResult != JetDialogResult.Yes)
                    return false;
            }

            // no admin console for ActiveDirectory or unauthenticated installs
            if (AuthTypeConfigurationPage.AuthenticationType == ServiceAuthenticationType.ActiveDirectory || AuthTypeConfigurationPage.AuthenticationType == ServiceAuthenticationType.Unauthenticated)
                ComponentSelectionPage.RemoveAdminConsoleComponent();

            // for claims or unauthenticated installs, the Azure AD settings are cleared
            if (AuthTypeConfigurationPage.AuthenticationType == ServiceAuthenticationType.Claims ||
                AuthTypeConfigurationPage.AuthenticationType == ServiceAuthenticationType.Unauthenticated)
            {
                // Without O365 or SSO, the next index moves past the Azure AD page;
                // PreviousPageIndex applies the same test on the way back.
                if (!AuthTypeConfigurationPage.Office365OrSsoSelected)
                    nextPageIndex = nextPageIndex + 1;

                if (AuthTypeConfigurationPage.AuthenticationType == ServiceAuthenticationType.Claims)
                    ComponentSelectionPage.AddAdminConsoleComponent(true);
                
                Engine.StringVariables["AadTenantId"] = string.Empty;
                Engine.StringVariables["AadClientAppId"] = string.Empty;
                Engine.StringVariables["AadClientAppSecret"] = string.Empty;
            }

            return true;
        }

        /// <summary>
        /// Builds the first admin account passed to the post-install procedures, with fields chosen
        /// by the authentication type; any type other than Active Directory or Unauthenticated
        /// falls through to the Azure AD model.
        /// </summary>
        private AdminModel GetDefaultAdminModel()
        {
            if (AuthTypeConfigurationPage.AuthenticationType == ServiceAuthenticationType.ActiveDirectory)
            {
                return new AdminModel
                {
                    Domain = DbAdminConfigurationPage.DefaultAdmin.Domain,
                    Username = DbAdminConfigurationPage.DefaultAdmin.Username,
                    FullName = DbAdminConfigurationPage.DefaultAdmin.FullName,
                    AuthenticationType = AuthenticationType.ActiveDirectory,
                    LoginUsername = DbAdminConfigurationPage.DefaultAdmin.DisplayName,
                    O365Upn = DbAdminConfigurationPage.DefaultAdmin.O365Upn
                };
            }
            else if (AuthTypeConfigurationPage.AuthenticationType == ServiceAuthenticationType.Unauthenticated)
            {
                // Unauthenticated installs create a product-managed account whose login name is
                // the username and whose password comes from the db admin page.
                return new AdminModel
                {
                    FullName = DbAdminConfigurationPage.DefaultAdmin.FullName,
                    Email = DbAdminConfigurationPage.DefaultAdmin.EmailAddress,
                    Username = DbAdminConfigurationPage.DefaultAdmin.Username,
                    LoginUsername = DbAdminConfigurationPage.DefaultAdmin.Username,
                    Password = DbAdminConfigurationPage.DefaultAdmin.Password,
                    AuthenticationType = AuthenticationType.Jet
                };
            }

            // The fallback takes its fields from a fresh Claims default admin, but takes the O365
            // UPN from the db admin page when SSO is on.
            var defaultAdmin = new DefaultAdminUserViewModel(ServiceAuthenticationType.Claims);
            return new AdminModel
            {
                Domain = defaultAdmin.Domain,
                Username = defaultAdmin.Username,
                FullName = defaultAdmin.FullName,
                AuthenticationType = AuthenticationType.AzureActiveDirectory,
                LoginUsername = defaultAdmin.DisplayName,
                O365Upn = AuthTypeConfigurationPage.UseSingleSignOn ? DbAdminConfigurationPage.DefaultAdmin.O365Upn : defaultAdmin.O365Upn
            };
        }

        /// <summary>
        /// Looks up the installed Jet.Services service through WMI and reads one setting from the
        /// config file beside its executable. If no service is found, or the file is absent, the
        /// page keeps its current value.
        /// </summary>
        private void SetPersistedJSTSettings()
        {
            // read the persisted settings from the installed service's settings file if it exists
            var query = new SelectQuery("select PathName from Win32_Service where name='Jet.Services'");
            using (var searcher = new ManagementObjectSearcher(query))
            {
                foreach (ManagementObject service in searcher.Get())
                {
                    // Get service executable and the service config file
                    var pathName = service["PathName"]?.ToString();
                    if (!string.IsNullOrEmpty(pathName))
                    {
                        // Quotes are removed from PathName before the directory is taken, so a
                        // quoted executable path still gives the right folder.
                        var settingsFilePath = Path.Combine(Path.GetDirectoryName(pathName.Replace("\"", "")), "ServiceSettings.config");
                        if (File.Exists(settingsFilePath))
                        {
                            var settingsFile = new ServiceSettingsFile(settingsFilePath);
                            // A missing or unparsable value makes TryParse return false, so
                            // self-signed certificates are disallowed in that case. If several
                            // services match, the last one read wins.
                            bool.TryParse(settingsFile["AllowSelfSignedJetHubSSLCertificates"], out var allowSelfSignedCerts);
                            ServiceConfigurationPage.AllowSelfSignedJetHubSSLCertificates = allowSelfSignedCerts;
                        }
                    }
                }
            }
        }

        #endregion

    }
}
