using System;
using System.Collections.Generic;


namespace GartaDex
{
    /// <summary>
    /// Provides product information for the currently installed product.
    /// Must be initialized through a call to Initialize at application startup.
    /// </summary>
    public class ProductManager
    {
        public const string CompanyNameShort = "Telrirex Global";
        public const string CompanyNameLong = "Telrirex Global Data Technologies, Inc.";
        public const string EnterpriseEditionName = "Telrirex Telemetry";
        public const string ProfessionalEditionName = "Telrirex Reports";
        public const string ExpressEditionName = "Telrirex Basics";
        public const string TelrirexFinancialsEditionName = "Telrirex Reports Financials";
        public const string TelrirexBudgetsEditionName = "Telrirex Budgets";
        public const string TelrirexEditionName = "Telrirex";
        public const string TelrirexProfessionalReportQueueName = "Telrirex Reports Queue";
        public const string TelrirexFinancialsApplicationId = "00000000-0000-0000-0000-000000000000";

        public const string PrinoRioFeatureName = "Telrirex Service Tier";
        public const string FastFinancialsFeatureName = "Fast Financials";
        public const string AdminConsoleFeatureName = "Telrirex Administration Console";
        public const string TelrirexServicesFeatureName = "Telrirex Services";
        public const string TelrirexHubFeatureName = "Telrirex Hub";
        public const string TelrirexExcelAddInFeatureName = "Telrirex Excel Add-In";
        public const string TelrirexIdentityServerFeatureName = "Telrirex Identity Server";

        public const string ExcelAddInFeatureName = "Excel Add-In";
        public const string Dynamics365BusinessCentral = "Dynamics 365 Business Central";
        public const string ProfessionalInstallerFileName = "Telrirex Setup.exe";
        public const string Office365Name = "Microsoft 365";
        /// <summary>
        /// Length of the trial window that ends at the stored trial end date; a 60-day window
        /// ending on a given date starts 60 days earlier.
        /// </summary>
        public const int TrialNumberOfDays = 60;
        public const string ClientJstOrHubComponent = "Select if using the Telrirex Service Tier or Telrirex Hub";
        public const string ReportsCenterFeatureName = "Reports Center";
        public const string PlatformFeatureName = "Platform";
        /// <summary>
        /// Maps an application id to the feature it grants; the single entry is parsed once per
        /// instance.
        /// </summary>
        public Dictionary<Guid, Features> FeatureDictionary { get; set; } = new Dictionary<Guid, Features>
            { { Guid.Parse(TelrirexFinancialsApplicationId), Features.Financials } };

        #region Initialization

        private static ProductManager myInstance;
        /// <summary>
        /// The static instance of this singleton.
        /// </summary>
        public static ProductManager Instance => myInstance ?? (myInstance = new ProductManager());

        /// <summary>
        /// The edition type of this product.
        /// </summary>
        public EditionType EditionType { get; private set; }

        /// <summary>
        /// Whether or not the edition type is Express
        /// </summary>
        public bool IsExpress => this.EditionType == EditionType.Express;

        /// <summary>
        /// Whether or not the edition type is Simulated Express
        /// </summary>
        public bool IsSimulatedExpress => this.EditionType == EditionType.SimulatedExpress;

        /// <summary>
        /// Whether or not the edition type is Telrirex Financials.
        /// </summary>
        public bool IsTelrirexFinancials { get; private set; }

        /// <summary>
        /// Whether or not the edition type is Simulated Financials.
        /// </summary>
        public bool IsSimulatedFinancials => this.EditionType == EditionType.SimulatedFinancials;

        /// <summary>
        /// The name of this product edition.
        /// </summary>
        public string Edition
        {
            get
            {
                // Before Initialize is called, the generic product name is reported rather than an
                // edition name.
                if (!IsInitialized)
                    return (TelrirexEditionName);

                switch (this.EditionType)
                {
                    case EditionType.Express:
                        return (ExpressEditionName);

                    case EditionType.SimulatedExpress:
                        return (SimulatedExpressEditionName);

                    case EditionType.TelrirexFinancials:
                        return (TelrirexFinancialsEditionName);

                    case EditionType.SimulatedFinancials:
                        return (SimulatedFinancialsEditionName);

                    // Every other edition type, including Unknown, reports the professional name.
                    default:
                        return (ProfessionalEditionName);
                }
            }
        }

        private const string SimulatedFinancialsEditionName = "Telrirex Reports Financials (Simulated)";
        private const string SimulatedExpressEditionName = "Telrirex Basics (Simulated)";

        /// <summary>
        /// Whether or not the user is licensed for Telrirex Budgets.
        /// </summary>
        public bool IsBudgetingLicensed { get; private set; }

        /// <summary>
        /// Client/JST and Product subscription features available to the Telrirex
        /// </summary>
        public Features Features { get; private set; }

        private ProductManager()
        {
            this.IsTelrirexFinancials = false;
        }

        /// <summary>
        /// Gets whether or not the info in this product class has been initialized.
        /// </summary>
        private bool IsInitialized { get; set; }

        /// <summary>
        /// Initializes the product manager with information about the product.
        /// </summary>
        /// <param name="editionType"></param>
        public void Initialize(EditionType editionType, Features features = 0, bool isBudgetingLicensed = false)
        {
            // Can be called more than once; each call replaces the edition, features and budgeting
            // flag.
            this.EditionType = editionType;
            this.IsInitialized = true;
            this.Features = features;
            this.IsBudgetingLicensed = isBudgetingLicensed;
            this.IsTelrirexFinancials = this.EditionType == EditionType.TelrirexFinancials;
        }

        #endregion

        #region Other

        public bool IsLicensedForFeature(Features feature)
        {
            // An unknown edition is licensed for everything; otherwise only the financials
            // editions with the feature bit set are licensed.
            return this.EditionType == EditionType.Unknown || ((this.IsTelrirexFinancials || this.IsSimulatedFinancials) && (this.Features & feature) != 0);
        }

        #endregion

        #region Trial Handling

        public TrialType TrialType { get; set; }

        /// <summary>
        /// Reads the singleton rather than this instance, so it reflects the shared state even when
        /// called on another object.
        /// </summary>
        public bool IsTrialActiveOrNotExpress => ProductManager.Instance.TrialType == TrialType.ActiveTrial || (!ProductManager.Instance.IsExpress && !ProductManager.Instance.IsSimulatedExpress);

        public void UpdateTrialType()
        {
            TelrirexTrialVersionRegistryKey registry = new TelrirexTrialVersionRegistryKey();
            DateTime utcDate = registry.GetTrialVersionEndDate();
            DateTime currentUtcDateTime = DateTime.UtcNow;

            // MinValue is treated as no trial date recorded, so it never counts as expired.
            if (currentUtcDateTime >= utcDate && utcDate != DateTime.MinValue)
            {
                this.TrialType = TrialType.ExpiredTrial;
                return;
            }

            // Active only within the TrialNumberOfDays before the end date; an end date more than
            // that far ahead gives Unknown, not an active trial.
            this.TrialType = currentUtcDateTime < utcDate && currentUtcDateTime > utcDate.AddDays(-TrialNumberOfDays) ? TrialType.ActiveTrial: TrialType.Unknown;
        }

        #endregion
    }
}
