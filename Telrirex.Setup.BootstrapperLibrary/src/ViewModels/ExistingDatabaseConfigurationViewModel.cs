/*
 * Models the page shown when an existing database is found, holding upgrade and backup choices
 * that both default to true. Setting DatabaseName rebuilds the page header from a formatted
 * message. PerformDatabaseBackupEnabled selects which notice text the page shows. Next is always
 * enabled on this page.
 */
using Telrirex.Setup.BootstrapperLibrary.Models;
using Telrirex.Setup.BootstrapperLibrary.Resources;
using static Microsoft.Tools.WindowsInstallerXml.Bootstrapper.Engine;

namespace Telrirex.Setup.BootstrapperLibrary.ViewModels
{
    [System.Reflection.Obfuscation(Exclude = true)]
    class ExistingDatabaseConfigurationViewModel : ConfigurationPageViewModelBase
    {
        private bool myPerformDatabaseBackup;
        private bool myPerformDatabaseUpgrade;
        private bool myCanUpgradeExistingDatabase;
        private string myDatabaseName;

        public bool PerformDatabaseUpgrade
        {
            get
            {
                return this.myPerformDatabaseUpgrade;
            }

            set
            {
                if (this.myPerformDatabaseUpgrade != value)
                {
                    this.myPerformDatabaseUpgrade = value;
                    this.OnPropertyChanged("PerformDatabaseUpgrade");
                }
            }
        }

        public bool PerformDatabaseBackup
        {
            get
            {
                return this.myPerformDatabaseBackup;
            }

            set
            {
                if (this.myPerformDatabaseBackup != value)
                {
                    this.myPerformDatabaseBackup = value;
                    this.OnPropertyChanged("PerformDatabaseBackup");
                }
            }
        }

        /// <summary>
        /// A plain property with no change notification; it also decides which message
        /// NonJstDatabaseSelectedMessage returns.
        /// </summary>
        public bool PerformDatabaseBackupEnabled { get; set; }

        public bool CanUpgradeExistingDatabase
        {
            get
            {
                return this.myCanUpgradeExistingDatabase;
            }

            set
            {
                if (this.myCanUpgradeExistingDatabase != value)
                {
                    this.myCanUpgradeExistingDatabase = value;
                    this.OnPropertyChanged("CanUpgradeExistingDatabase");
                }
            }
        }

        public string DatabaseName
        {
            get
            {
                return this.myDatabaseName;
            }

            set
            {
                // The comparison only skips a redundant store, and no change notification is
                // raised for DatabaseName.
                if (this.myDatabaseName != value)
                {
                    this.myDatabaseName = value;
                }

                // The header is rebuilt on every set, even when the name is unchanged.
                this.Header = new HeaderViewModel(string.Format(BootstrapperResources.ExistingDatabaseUpgradeMessage, value));
            }
        }

        public string NonJstDatabaseSelectedMessage
        {
            get
            {
                // When backup is enabled, the formatted text is shown; otherwise the migrations
                // notice is shown.
                if (this.PerformDatabaseBackupEnabled)
                {
                    return string.Format(BootstrapperResources.NonJstDatabaseSelectedMessageV2, "PrinoRio");
                }
                else
                {
                    return BootstrapperResources.AADMigrationsUnsupportedMessasge;
                }
            }
        }

        public override int PageOrder
        {
            get { return 35; }
        }

        public ExistingDatabaseConfigurationViewModel(Variables<string> engineVariables)
            : base(string.Empty, engineVariables)
        {
            // The fields start false, so each assignment here raises its change notification.
            this.PerformDatabaseUpgrade = true;
            this.PerformDatabaseBackup = true;
            this.PerformDatabaseBackupEnabled = true;
            this.IsRequiredFieldsTagVisible = false;
        }

        public override bool IsNextEnabled
        {
            get { return true; }
        }
    }
}
