/*
 * Holds the choices of the new-data-source dialog and decides whether they can be saved. In adding
 * mode, the first constructor builds the product list from a fixed catalogue, filtered by the
 * cloud option and by licence. Picking a product through SelectedDataSourceType rebuilds its
 * connection methods and preselects the first one. ConvertedDataSourceType then maps the product
 * and method pair to a stored type, which CanSave checks. In copy or rename mode, the second
 * constructor pins the stored type and offers no products, so CanSave then turns only on the name.
 */
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using GartaDex;
using GartaDex.Resources;
using Telrirex.Data.Shared;
using Telrirex.Services.Shared.Models.Activation;

namespace TalbeTia.UI.ViewModels
{
    /// <summary>
    /// What the new-data-source dialog is doing: adding a source, or copying or renaming the
    /// current one.
    /// </summary>
    [Obfuscation(Exclude = true)]
    public enum NewDataSourceOperationType
    {
        New,
        Copy,
        /// <summary>
        /// Rename is the only operation for which CanSave also requires the name to differ from the
        /// name passed in.
        /// </summary>
        Rename
    }

    /// <summary>
    /// The name, product and connection method of a data source about to be added, copied or
    /// renamed. The product and connection pair is converted to the stored data source type.
    /// </summary>
    [Obfuscation(Exclude = true)]
    internal class AddNewDataSourceViewModel : ViewModelBase
    {
        private string myDataSourceName;
        private NewDataSourceType mySelectedDataSourceType;
        private NewDataSourceConnectionType mySelectedConnectionType;
        /// <summary>
        /// Only the copy-or-rename constructor sets this; when it has a value,
        /// ConvertedDataSourceType returns it and ignores both selections.
        /// </summary>
        private readonly DataSourceType? myFixedDataSourceType;
        /// <summary>
        /// The name before editing; CanSave compares against it only in Rename mode, and it stays
        /// null in adding mode.
        /// </summary>
        private readonly string myOriginalName;

        /// <param name="isServiceConsole">True offers every product, as the service administers sources for all users;
        /// false offers only the products the licence (the token, else the platform connectors) covers.</param>
        public AddNewDataSourceViewModel(bool isServiceConsole, ActivationToken token, bool includeCloudConnector = true, PlatformConnectorHelper platformConnectors = null)
        {
            OperationType = NewDataSourceOperationType.New;
            // The catalogue's order is kept. Example: with includeCloudConnector false and a token
            // holding only GP licences, the list is just GreatPlains, since every other product's
            // family count is zero.
            DataSourceTypes = AllDataSourceTypes
                .Where(type => type.Key != NewDataSourceType.CloudConnector || includeCloudConnector)
                .Where(type => isServiceConsole || IsLicensed(type.Key, token, platformConnectors))
                .ToList();
            // The prompt is not an entry of the catalogue, so the dialog opens with no product
            // chosen; it is set on the field to skip the setter's connection reset and
            // notifications.
            mySelectedDataSourceType = NewDataSourceType.SelectDatabasePrompt;
            myDataSourceName = string.Empty;
        }

        public AddNewDataSourceViewModel(DataSourceType dataSourceType, string dataSourceName, NewDataSourceOperationType operationType)
        {
            OperationType = operationType;
            // An empty list rather than null, so code enumerating the products in copy or rename
            // mode needs no null check.
            DataSourceTypes = new List<KeyValuePair<NewDataSourceType, string>>();
            myFixedDataSourceType = dataSourceType;
            myOriginalName = dataSourceName;
            // Starts as the original name, so a rename cannot be saved until the user changes it.
            myDataSourceName = dataSourceName;
        }

        public NewDataSourceOperationType OperationType { get; }

        public string DataSourceName
        {
            get => myDataSourceName;
            set
            {
                myDataSourceName = value;
                OnPropertyChanged();
                // CanSave depends on the name (non-blank, and different from the original when
                // renaming), so it is announced on every change.
                OnPropertyChanged(nameof(CanSave));
            }
        }

        public List<KeyValuePair<NewDataSourceType, string>> DataSourceTypes { get; }

        public NewDataSourceType SelectedDataSourceType
        {
            get => mySelectedDataSourceType;
            set
            {
                // This must be stored before ConnectionTypes is read on the next line, because
                // that list is built from this field; reading it first would preselect a method of
                // the previous product.
                mySelectedDataSourceType = value;
                // A new product starts on its first connection method, or on the prompt when it has none.
                mySelectedConnectionType = ConnectionTypes.Select(type => type.Key).FirstOrDefault();
                // The connection choice was changed on the field, bypassing its setter, so its
                // notification is raised here. So are the notifications of the list and flags that
                // follow from the product.
                OnPropertyChanged();
                OnPropertyChanged(nameof(ConnectionTypes));
                OnPropertyChanged(nameof(SelectedConnectionType));
                OnPropertyChanged(nameof(IsConnectionTypeRequired));
                OnPropertyChanged(nameof(CanSave));
            }
        }

        /// <summary>
        /// The connection methods of the selected product; empty when the product has only one.
        /// </summary>
        public List<KeyValuePair<NewDataSourceConnectionType, string>> ConnectionTypes
        {
            get
            {
                // Builds a new list on each read, in the order the methods are offered; the first
                // entry becomes the preselected method. Navision2009, Cube, Other, CloudConnector
                // and SynapseWithFandSC have a single method and fall to the empty default.
                switch (mySelectedDataSourceType)
                {
                    case NewDataSourceType.Navision2013:
                        return Connections(NewDataSourceConnectionType.NavisionWebService, NewDataSourceConnectionType.NavisionSql,
                            NewDataSourceConnectionType.NavisionSqlMultitenant, NewDataSourceConnectionType.NavisionRemoteDataService);
                    case NewDataSourceType.BusinessCentral:
                        // NavisionRemoteDataService is offered here as well;
                        // ConvertedDataSourceType turns it into
                        // DataSourceType.NavisionRemoteDataService for either product.
                        return Connections(NewDataSourceConnectionType.BusinessCentralWebServicesCloud, NewDataSourceConnectionType.BusinessCentralWebServicesOnPrem,
                            NewDataSourceConnectionType.BusinessCentralSql, NewDataSourceConnectionType.BusinessCentralSqlMultitenant, NewDataSourceConnectionType.NavisionRemoteDataService);
                    case NewDataSourceType.GreatPlains:
                        return Connections(NewDataSourceConnectionType.GP, NewDataSourceConnectionType.GPRemoteDataService);
                    case NewDataSourceType.Warehouse:
                        return Connections(NewDataSourceConnectionType.Warehouse, NewDataSourceConnectionType.WarehouseRemoteDataService);
                    default:
                        return new List<KeyValuePair<NewDataSourceConnectionType, string>>();
                }
            }
        }

        public NewDataSourceConnectionType SelectedConnectionType
        {
            get => mySelectedConnectionType;
            set
            {
                mySelectedConnectionType = value;
                OnPropertyChanged();
                OnPropertyChanged(nameof(CanSave));
            }
        }

        /// <summary>
        /// True exactly when the product lists connection methods. For instance, GreatPlains gives
        /// two entries and Cube none.
        /// </summary>
        public bool IsConnectionTypeRequired => ConnectionTypes.Count > 0;

        /// <summary>
        /// The stored type: the source's own type when copying or renaming, else the conversion of
        /// the chosen product and connection method (NoDataSource while either is still a prompt).
        /// </summary>
        public DataSourceType ConvertedDataSourceType
        {
            get
            {
                // Checked first, so a copied or renamed source keeps its type whatever the
                // selection fields hold.
                if (myFixedDataSourceType.HasValue)
                {
                    return myFixedDataSourceType.Value;
                }

                // Products with a single connection method map directly; the rest fall through to
                // the connection switch.
                switch (mySelectedDataSourceType)
                {
                    case NewDataSourceType.Navision2009:
                        return DataSourceType.Navision;
                    case NewDataSourceType.Cube:
                        return DataSourceType.Cube;
                    case NewDataSourceType.Other:
                        return DataSourceType.Universal;
                    case NewDataSourceType.CloudConnector:
                        return DataSourceType.CloudConnector;
                    case NewDataSourceType.SynapseWithFandSC:
                        return DataSourceType.SynapseWithFandSC;
                }

                // Example: BusinessCentral with BusinessCentralWebServicesOnPrem selected yields
                // DataSourceType.BusinessCentralWebServicesOnPrem; GreatPlains with GP yields
                // DataSourceType.GreatPlains.
                switch (mySelectedConnectionType)
                {
                    case NewDataSourceConnectionType.NavisionWebService:
                        return DataSourceType.NavisionWebService;
                    case NewDataSourceConnectionType.NavisionSql:
                        return DataSourceType.NavisionSql;
                    case NewDataSourceConnectionType.NavisionSqlMultitenant:
                        return DataSourceType.NavisionSqlMultitenant;
                    case NewDataSourceConnectionType.NavisionRemoteDataService:
                        return DataSourceType.NavisionRemoteDataService;
                    case NewDataSourceConnectionType.BusinessCentralSql:
                        return DataSourceType.BusinessCentralSql;
                    case NewDataSourceConnectionType.BusinessCentralSqlMultitenant:
                        return DataSourceType.BusinessCentralSqlMultitenant;
                    case NewDataSourceConnectionType.BusinessCentralWebServicesCloud:
                        return DataSourceType.BusinessCentralWebServicesCloud;
                    case NewDataSourceConnectionType.BusinessCentralWebServicesOnPrem:
                        return DataSourceType.BusinessCentralWebServicesOnPrem;
                    case NewDataSourceConnectionType.GP:
                        return DataSourceType.GreatPlains;
                    case NewDataSourceConnectionType.GPRemoteDataService:
                        return DataSourceType.GreatPlainsRemoteDataService;
                    case NewDataSourceConnectionType.Warehouse:
                        return DataSourceType.Warehouse;
                    case NewDataSourceConnectionType.WarehouseRemoteDataService:
                        return DataSourceType.WarehouseRemoteDataService;
                    default:
                        // Reached for any connection value not listed above.
                        return DataSourceType.NoDataSource;
                }
            }
        }

        /// <summary>
        /// A name and a type are needed; a rename must change the name.
        /// </summary>
        public bool CanSave => !string.IsNullOrWhiteSpace(DataSourceName)
            && ConvertedDataSourceType != DataSourceType.NoDataSource
            && (OperationType != NewDataSourceOperationType.Rename || DataSourceName != myOriginalName);

        /// <summary>
        /// Its order is the order of the product list. The captions are read once, when the class's
        /// static fields are first initialised.
        /// </summary>
        private static readonly List<KeyValuePair<NewDataSourceType, string>> AllDataSourceTypes = new List<KeyValuePair<NewDataSourceType, string>>
        {
            new KeyValuePair<NewDataSourceType, string>(NewDataSourceType.BusinessCentral, StringResources.NewDataSourceTypeBusinessCentralCaption),
            new KeyValuePair<NewDataSourceType, string>(NewDataSourceType.Navision2013, StringResources.NewDataSourceTypeNavision2013CaptionV1),
            new KeyValuePair<NewDataSourceType, string>(NewDataSourceType.Navision2009, StringResources.NewDataSourceTypeNavision2009Caption),
            new KeyValuePair<NewDataSourceType, string>(NewDataSourceType.GreatPlains, StringResources.NewDataSourceTypeGreatPlainsCaption),
            new KeyValuePair<NewDataSourceType, string>(NewDataSourceType.Warehouse, StringResources.NewDataSourceTypeWarehouseCaption),
            new KeyValuePair<NewDataSourceType, string>(NewDataSourceType.Cube, StringResources.NewDataSourceTypeCubeCaption),
            new KeyValuePair<NewDataSourceType, string>(NewDataSourceType.SynapseWithFandSC, StringResources.NewDataSourceTypeSynapseWithFAndSCCaption),
            new KeyValuePair<NewDataSourceType, string>(NewDataSourceType.CloudConnector, StringResources.NewDataSourceTypeCloudConnectorCaption),
            new KeyValuePair<NewDataSourceType, string>(NewDataSourceType.Other, StringResources.NewDataSourceTypeOtherCaption)
        };

        /// <summary>
        /// Pairs each method with its caption and keeps the argument order, so the first argument
        /// becomes the default selection.
        /// </summary>
        private static List<KeyValuePair<NewDataSourceConnectionType, string>> Connections(params NewDataSourceConnectionType[] types)
        {
            return types.Select(type => new KeyValuePair<NewDataSourceConnectionType, string>(type, ConnectionCaption(type))).ToList();
        }

        private static string ConnectionCaption(NewDataSourceConnectionType type)
        {
            // Several methods share a caption: the SQL methods of Navision and Business Central,
            // GP and Warehouse on premises, and every remote data service method through the
            // default branch.
            switch (type)
            {
                case NewDataSourceConnectionType.NavisionWebService:
                    return StringResources.NewDataSourceConnectionTypeNavisionWebServiceCaption;
                case NewDataSourceConnectionType.NavisionSql:
                case NewDataSourceConnectionType.BusinessCentralSql:
                    return StringResources.NewDataSourceConnectionTypeNavisionSqlCaption;
                case NewDataSourceConnectionType.NavisionSqlMultitenant:
                case NewDataSourceConnectionType.BusinessCentralSqlMultitenant:
                    return StringResources.NewDataSourceConnectionTypeNavisionSqlMultitenantCaption;
                case NewDataSourceConnectionType.BusinessCentralWebServicesCloud:
                    return StringResources.NewDataSourceConnectionTypeBusinessCentralWebServicesCloudCaption;
                case NewDataSourceConnectionType.BusinessCentralWebServicesOnPrem:
                    return StringResources.NewDataSourceConnectionTypeBusinessCentralWebServicesOnPremCaption;
                case NewDataSourceConnectionType.GP:
                case NewDataSourceConnectionType.Warehouse:
                    return StringResources.NewDataSourceConnectionTypeOnPremisesDataServiceCaption;
                default:
                    return StringResources.NewDataSourceConnectionTypeRemoteDataServiceCaption;
            }
        }

        /// <summary>
        /// A product is offered when the token (or, without one, the platform connectors) holds a
        /// licence of its family; an enterprise licence covers every product.
        /// </summary>
        private static bool IsLicensed(NewDataSourceType type, ActivationToken token, PlatformConnectorHelper platformConnectors)
        {
            // When a token is given, it decides alone; the platform connectors are consulted only
            // without one. Example: a token with one Nav licence and no Business Central licence
            // still offers BusinessCentral, since its count is 0 + 1.
            if (token != null)
            {
                return token.EnterpriseLicenseNumbers.Count > 0 || LicenseCount(type, token) > 0;
            }

            // With neither a token nor connectors, no product is licensed, so outside the service
            // console the list comes out empty.
            return platformConnectors != null && (platformConnectors.EnterpriseConnectors.Count > 0 || LicenseCount(type, platformConnectors) > 0);
        }

        /// <summary>
        /// Maps each product to the licence family that covers it; Warehouse, Cube and Other fall
        /// to the default and are counted as universal.
        /// </summary>
        private static int LicenseCount(NewDataSourceType type, ActivationToken token)
        {
            switch (type)
            {
                case NewDataSourceType.BusinessCentral:
                case NewDataSourceType.CloudConnector:
                    return token.BusinessCentralLicenseNumbers.Count + token.NavLicenseNumbers.Count;
                case NewDataSourceType.Navision2013:
                case NewDataSourceType.Navision2009:
                    return token.NavLicenseNumbers.Count;
                case NewDataSourceType.GreatPlains:
                    return token.GpLicenseNumbers.Count;
                case NewDataSourceType.SynapseWithFandSC:
                    return token.SynapseWithFandScLicenseNumbers.Count;
                default:
                    return token.UniversalLicenseNumbers.Count;
            }
        }

        /// <summary>
        /// Mirrors the token overload family by family, with FSCM connectors counting for
        /// SynapseWithFandSC.
        /// </summary>
        private static int LicenseCount(NewDataSourceType type, PlatformConnectorHelper connectors)
        {
            switch (type)
            {
                case NewDataSourceType.BusinessCentral:
                case NewDataSourceType.CloudConnector:
                    return connectors.BCConnectors.Count + connectors.NAVConnectors.Count;
                case NewDataSourceType.Navision2013:
                case NewDataSourceType.Navision2009:
                    return connectors.NAVConnectors.Count;
                case NewDataSourceType.GreatPlains:
                    return connectors.GPConnectors.Count;
                case NewDataSourceType.SynapseWithFandSC:
                    return connectors.FSCMConnectors.Count;
                default:
                    return connectors.UniversalConnectors.Count;
            }
        }
    }
}
