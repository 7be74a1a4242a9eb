/*
 * Backs a WPF settings view for one data source: it exposes the source's pages, a timed connection
 * test, its license status, favorite-table import and its icons. Subclasses supply the pages
 * through GetPages and may replace the timed connection step. The license state is computed lazily
 * on the first read of LicensedAs, and refreshed after a successful connection test or when the
 * license command runs; each refresh also sets the message properties the view binds to. The
 * constructor subscribes to the shared data source list so IsDefault and the icons follow the
 * current default, and Dispose removes that subscription.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Windows;
using System.Windows.Input;
using System.Windows.Media.Imaging;
using System.Xml;
using TalbeTia;
using TalbeTia.UI;
using TalbeTia.UI.Controls;
using TalbeTia.UI.Windows;
using Telrirex.Data;
using Telrirex.Data.Shared;
using Telrirex.Data.Shared.Ado;
using Telrirex.Data.Shared.Cubes;
using Telrirex.Data.Shared.Nav;
using Telrirex.Framework;
using Telrirex.Framework.Views;
using Telrirex.Licensing.ViewModels;
using Telrirex.Services.Client.Clients;
using Telrirex.Services.Shared.Models.Activation;
using GartaDex;
using GartaDex.Resources;
using Microsoft.Win32;
using System.Net;

namespace Telrirex.DataSourceSettings.ViewModels
{
    /// <summary>
    /// Abstract base for per-source settings view models; a derived class must implement GetPages
    /// and may override the pages, the connection step and the import commands.
    /// </summary>
    [Obfuscation( Exclude = true )]
    internal abstract class DataSourceViewModel : GartaDex.ViewModelBase
    {
        /// <summary>
        /// Called at most once per instance, through Pages, which keeps whatever it returns.
        /// </summary>
        protected abstract IEnumerable<IPageViewModel> GetPages();
        public DataSourceInfo Info { get; private set; }
        public string Name => Info == null || string.IsNullOrEmpty( Info.Name ) ? string.Empty : Info.Name;
        /// <summary>
        /// The returned enumerable itself is cached, so a deferred sequence from GetPages is
        /// re-evaluated on each enumeration rather than frozen.
        /// </summary>
        public virtual IEnumerable<IPageViewModel> Pages => myPages ?? ( myPages = GetPages() );

        public virtual IPageViewModel CurrentPage
        {
            // With nothing selected yet, the first page becomes current; First throws if Pages is
            // empty.
            get => myCurrentPage ?? ( myCurrentPage = Pages.First() );

            set
            {
                myCurrentPage = value;
                OnPropertyChanged( "CurrentPage" );
            }
        }

        public LicenseType LicensedAs
        {
            get
            {
                // A first read computes the status; while UpdateLicenseStatus is already running,
                // the stored value is returned instead of starting a nested update.
                if ( myLicensedAs == LicenseType.NotSet && !UpdatingLicenseStatus )
                {
                    LicensedAs = UpdateLicenseStatus();
                }

                return myLicensedAs;
            }

            protected set
            {
                myLicensedAs = value;
                OnPropertyChanged( "LicensedAs" );
            }
        }

        public string LicensedAsMessage
        {
            get => myLicensedAsMessage;

            protected set
            {
                myLicensedAsMessage = value;
                OnPropertyChanged( "LicensedAsMessage" );
            }
        }

        /// <summary>
        /// The command parameter must be a Window, because the cast throws for any other object;
        /// the command can always execute.
        /// </summary>
        public ICommand LicensedAsCommand => myLicensedAsCommand ?? ( myLicensedAsCommand = new Command( window => ShowLicensedAsMessage( (Window)window ), canExecuteParameter => true ) );

        private string LicensedAsErrorMessage
        {
            get => myLicensedAsErrorMessage;

            set
            {
                // PropertyChanged is raised only when the text actually changes.
                if ( myLicensedAsErrorMessage != value )
                {
                    myLicensedAsErrorMessage = value;
                    OnPropertyChanged( "LicensedAsErrorMessage" );
                }
            }
        }

        protected DataSourceViewModel( DataSourceInfo info )
        {
            Info = info;
            // The constructor reads Info.Name, so a null info throws here, although Name and
            // ToString themselves tolerate a null Info.
            IsDefault = JetDataSourceSettings.DataSources.Default.Name == Info.Name;
            // This subscription keeps the instance reachable from the shared data source list
            // until Dispose removes it.
            JetDataSourceSettings.DataSources.PropertyChanged += DataSourcesPropertyChanged;
        }

        public void TestConnection( Window windowOwner )
        {
            // Stays false unless both the connection and the license lookup succeed; the finally
            // block relies on it.
            var licenseInfoRetrieved = false;
            try
            {
                // The stopwatch is started and stopped only inside the overridable TestConnection,
                // so the reported time covers whatever that step measures.
                var stopWatch = new Stopwatch();
                using ( new WpfWaitCursor() )
                {
                    // services require the authentication validation (actually navauthenticationvalidaton is wrong here)
                    Telrirex.Data.Shared.Nav.Office365AuthenticationHelper.ValidateAuthentication( Info );
                    TestConnection( stopWatch );
                    // A successful connection refreshes the license state, since the license can
                    // depend on the data source.
                    LicensedAs = UpdateLicenseStatus();
                    licenseInfoRetrieved = true;
                }

                // For example, an elapsed time of 250 ms is formatted into ResponseTimeCaption and
                // appended after a blank line.
                var message = StringResources.TestConnectionSucceededMessage + "\n\n" + string.Format( StringResources.ResponseTimeCaption, stopWatch.ElapsedMilliseconds );
                JetMessageBoxNoHeader.Show( message, windowOwner, JetDialogIcon.Information, title: StringResources.TestConnectionSucceededCaption );
            }
            catch( RemoteDataServiceCertificateValidationException ex )
            {
                // Certificate validation failures go to ErrorHandler.Handle rather than the plain
                // error display used for all other exceptions.
                ErrorHandler.Handle( ex );
            }
            catch( Exception ex )
            {
                // An AggregateException is unwrapped only when its inner exception is a
                // BelroTiaException, so that message is shown instead of the wrapper.
                if ( ex is AggregateException aggregateException && aggregateException.InnerException is BelroTiaException )
                {
                    ErrorHandler.ShowError( aggregateException.InnerException );
                }
                else
                {
                    ErrorHandler.ShowError( ex );
                }
            }
            finally
            {
                // Any failure, in validation, connection or license lookup, leaves the source
                // shown as NotLicensed.
                if ( !licenseInfoRetrieved )
                {
                    LicensedAs = LicenseType.NotLicensed;
                }
            }
        }

        protected LicenseType UpdateLicenseStatus()
        {
            // The flag stops the LicensedAs getter from starting a second update while this one
            // runs; finally clears it even when the lookup throws.
            UpdatingLicenseStatus = true;
            try
            {
                var userTypes = GetLicenseUserType();
                // The message is set for every user type, including the unlicensed default, before
                // the status is chosen.
                LicensedAsMessage = GetLicenseMessage( userTypes );
                switch( userTypes )
                {
                case UserTypes.Designer:
                case UserTypes.Viewer:
                    // Designer and Viewer both count as licensed; an expiring professional license
                    // maps to Expiring. Every other user type is NotLicensed.
                    return LicenseManager.Instance.IsJetProfessionalExpiring() ? LicenseType.Expiring : LicenseType.Licensed;

                default:
                    return LicenseType.NotLicensed;
                }
            }
            finally
            {
                UpdatingLicenseStatus = false;
            }
        }

        /// <summary>
        /// An override must start and stop the stopwatch around the part it wants timed, or the
        /// caller reports 0 ms.
        /// </summary>
        protected virtual void TestConnection( Stopwatch stopWatch )
        {
            // Forcefully add TLS12 and TLS13 support for all plattforms (TLS13 might require .NET 4.8).
            ServicePointManager.SecurityProtocol |= SecurityProtocolType.Tls12 | SecurityProtocolType.Tls13;

            // The data source is disposed at the end of the block, whether or not opening the
            // company succeeds.
            using ( var dataSource = JetDataSourceFactory.CreateDataSource( Info, false ) )
            {
                DataSourceManager.Instance.OpenDataSource( dataSource );
                // Only OpenCompany is timed; opening the data source beforehand is excluded from
                // the response time.
                stopWatch.Start();
                dataSource.OpenCompany();
                stopWatch.Stop();
            }
        }

        /// <summary>
        /// Refreshes the license state first. A license error message ends the flow. The
        /// expiring-license and simulated-viewer notices are shown in turn and do not stop it; the
        /// token dialog opens only when a token exists.
        /// </summary>
        private void ShowLicensedAsMessage( Window owner )
        {
            ExcelAddInTelemetryManager.Instance.Log( new Telrirex.Telemetry.Models.ClickEvent( "DataSourceSettings_LicenseInfo" ) );
            LicensedAs = UpdateLicenseStatus();

            if ( !string.IsNullOrEmpty( LicensedAsErrorMessage ) )
            {
                JetMessageBoxNoHeader.Show( LicensedAsErrorMessage, owner );
                return;
            }

            if ( LicenseManager.Instance.IsJetProfessionalExpiring( out var expiresAfter, out var expiringInDays ) )
            {
                JetMessageBoxNoHeader.Show( string.Format( StringResources.ExpiringJetLicenseMessage, expiresAfter, expiringInDays ), owner, JetDialogIcon.Alert );
            }

            if ( JetSettings.Instance.SimulationMode == SimulationMode.Viewer )
            {
                JetMessageBoxNoHeader.Show( StringResources.SimulateViewerMessage, owner, JetDialogIcon.Error );
            }

            var window = new ActivationTokenInfoWindow();

            var token = LicenseManager.Instance.GetTokenCopy();
            // Without an activation token, an activation-required message names the product
            // edition and no token dialog is shown.
            if ( token == null )
            {
                JetMessageBoxNoHeader.Show( string.Format( StringResources.ActivationRequiredMessage, ProductManager.Instance.Edition ), owner, JetDialogIcon.Alert );
                return;
            }

            var currentConnector = GetCurrentConnector( token );
            if ( token.UserStatus == UserLicenseStatus.Unlicensed )
            {
                // An unlicensed token gets a window 20 units taller than the default.
                window.Height += 20;
            }

            window.DataContext = new ActivationTokenInfoViewModel( LicenseManager.Instance.GetTokenCopy(), currentConnector );
            window.Owner = owner;
            window.ShowDialog();
        }

        /// <summary>
        /// Picks the license number to display. NotLicensed wins outright; then a list matching the
        /// source kind; then universal, enterprise and Business Central numbers in that order.
        /// Example: a NAV source whose Nav list is empty but whose universal list holds one number
        /// returns that number.
        /// </summary>
        private string GetCurrentConnector( ActivationToken token )
        {
            if ( LicensedAs == LicenseType.NotLicensed )
            {
                return StringResources.UnlicensedMessage;
            }
            else if ( Info is NavDataSourceInfoBase && token.NavLicenseNumbers.Count > 0 )
            {
                return token.NavLicenseNumbers.FirstOrDefault();
            }
            else if ( Info is GpDataSourceInfo && token.GpLicenseNumbers.Count > 0 )
            {
                return token.GpLicenseNumbers.FirstOrDefault();
            }
            else if ( ( Info is WarehouseDataSourceInfo || Info is CubeDataSourceInfo ) && token.EnterpriseLicenseNumbers.Count > 0 )
            {
                return token.EnterpriseLicenseNumbers.FirstOrDefault();
            }
            else if ( token.UniversalLicenseNumbers.Count > 0 )
            {
                return token.UniversalLicenseNumbers.FirstOrDefault();
            }
            else if ( token.EnterpriseLicenseNumbers.Count > 0 )
            {
                return token.EnterpriseLicenseNumbers.FirstOrDefault();
            }
            else if ( token.BusinessCentralLicenseNumbers.Count > 0 )
            {
                return token.BusinessCentralLicenseNumbers.FirstOrDefault();
            }
            else
            {
                return StringResources.UnlicensedMessage;
            }
        }

        /// <summary>
        /// Designer and Viewer get a licensed message naming the role; a viewer under viewer
        /// simulation gets the simulated text instead; any other type gets the unlicensed text.
        /// </summary>
        private string GetLicenseMessage( UserTypes type )
        {
            switch( type )
            {
            case UserTypes.Designer:
                return string.Format( StringResources.LicensedMessage, StringResources.DesignerCaption );
            case UserTypes.Viewer:
                return JetSettings.Instance.SimulationMode == SimulationMode.Viewer ? StringResources.LicensedAsSimulatedViewerMessage : string.Format( StringResources.LicensedMessage, StringResources.ViewerCaption );
            default:
                return StringResources.UnlicensedDataSourceMessage;
            }
        }

        /// <summary>
        /// The error message is cleared on every call, so an earlier failure is not shown after a
        /// later successful lookup.
        /// </summary>
        private UserTypes GetLicenseUserType()
        {
            LicensedAsErrorMessage = string.Empty;
            try
            {
                return LicenseManager.Instance.GetCurrentUserType( Info );
            }
            catch( GartaDex.BelroTiaException e )
            {
                // Any BelroTiaException becomes NotLicensed, with its message kept for
                // ShowLicensedAsMessage. Other exception types propagate to the caller.
                LicensedAsErrorMessage = e.GetErrorMessage( false );
                return UserTypes.Invalid;
            }
        }

        private LicenseType myLicensedAs;
        private string myLicensedAsMessage;
        private string myLicensedAsErrorMessage;
        private IPageViewModel myCurrentPage;
        private IEnumerable<IPageViewModel> myPages;
        private ICommand myLicensedAsCommand;

        #region Import

        private ICommand myImportFavoriteTablesCommand;
        private ICommand myImportDrilldownFormsAndTableDetailsCommand;

        /// <summary>
        /// The parameter must be a Window, and ImportFavoriteTables later requires it to be a
        /// JetRibbonWindow.
        /// </summary>
        public virtual ICommand ImportFavoriteTablesCommand => myImportFavoriteTablesCommand ?? ( myImportFavoriteTablesCommand = new Command( window => ImportFavoriteTables( (Window)window ), canExecuteParameter => true ) );
        /// <summary>
        /// In this class the command never executes; an override must replace it for the import to
        /// be usable.
        /// </summary>
        public virtual ICommand ImportDrilldownFormsAndTableDetailsCommand => myImportDrilldownFormsAndTableDetailsCommand ?? ( myImportDrilldownFormsAndTableDetailsCommand = new Command( window => { }, canExecuteParameter => false ) );
        public virtual string ImportDrilldownFormsAndTableDetailsCaption => StringResources.DrilldownFormsAndTableDetailsCaption;

        /// <summary>
        /// Asks for an XML file, then runs the import behind a progress window and reports success
        /// or the captured error.
        /// </summary>
        private void ImportFavoriteTables( Window window )
        {
            ExcelAddInTelemetryManager.Instance.Log( new Telrirex.Telemetry.Models.ClickEvent( "DataSourceSettings_ImportFavoriteTables" ) );

            var dialog = new OpenFileDialog()
            {
                Filter = string.Format( "{0} (*.xml)|*.xml|{1} (*.*)|*.*", StringResources.FavoritesCaption, StringResources.AllFilesCaption ),
                Title = StringResources.FavoritesCaption,
                CheckFileExists = true,
            };

            var result = dialog.ShowDialog( window );
            // ShowDialog returns a nullable bool; null or false means the user cancelled and
            // nothing is imported.
            if ( result != null && result.Value )
            {
                // The destination is chosen when the action runs: the settings service when
                // metadata is centralized, otherwise the local favorites file.
                void ImportAction()
                {
                    if ( Info.UseCentralizedMetadata )
                    {
                        ImportFavoriteTablesToDatabase( dialog.FileName, Info );
                    }
                    else
                    {
                        ImportFavoriteTablesToFileSystem( dialog.FileName, Info );
                    }
                }

                // The cast throws unless the window is a JetRibbonWindow; its handle becomes the
                // owner of the progress window and message boxes.
                var owner = ( (JetRibbonWindow)window ).Handle;

                // The progress window runs ImportAction and hands any exception to the callback,
                // which stores it in error; the result message is shown only after the progress
                // window returns.
                ThreadUtility.StartUIThread( () =>
                {
                    Exception error = null;

                    MultiThreadedProgressWindow.ShowWindow( StringResources.ImportingFavoriteTablesCaption, ImportAction, i => error = i, owner );

                    if ( error == null )
                    {
                        JetMessageBoxNoHeader.Show( StringResources.FavoriteTablesSuccessfullyImportedMessage, owner );
                    }
                    else
                    {
                        ErrorHandler.ShowError( error );
                    }

                    return true;
                }, null );
            }
        }

        #endregion

        /// <summary>
        /// Merges the file into info.FavoriteTables, then sends the whole merged collection as XML
        /// text to the data source service.
        /// </summary>
        private void ImportFavoriteTablesToDatabase( string fileName, DataSourceInfo info )
        {
            using ( var favoriteTablesReader = XmlReader.Create( fileName ) )
            {
                LoadFavorites( favoriteTablesReader, info );
            }

            // Save file into the common directory as well
            using ( var stream = new MemoryStream() )
            {
                // After Flush the stream is rewound to position 0 so the reader sees the XML from
                // its start.
                var textWriter = new XmlTextWriter( stream, System.Text.Encoding.Unicode );
                info.FavoriteTables.Write( textWriter );
                textWriter.Flush();
                stream.Position = 0;

                using ( var reader = new StreamReader( stream ) )
                {
                    using ( var client = JetSettingsServiceClientProvider.Instance.GetDataSourceServiceClient() )
                    {
                        // When the source has no Id, nothing is sent, yet the in-memory merge has
                        // already happened.
                        if ( Info.Id != null )
                        {
                            client.UpdateFavorites( Info.Id.Value, reader.ReadToEnd() );
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Merges the file into info.FavoriteTables and writes the whole merged collection as UTF-8
        /// XML to FavoriteTablesPath.
        /// </summary>
        private void ImportFavoriteTablesToFileSystem( string fileName, DataSourceInfo info )
        {
            using ( var reader = XmlReader.Create( fileName ) )
            {
                LoadFavorites( reader, info );

                // Save file into the common directory as well
                using ( var writer = new XmlTextWriter( info.FavoriteTablesPath, System.Text.Encoding.UTF8 ) )
                {
                    info.FavoriteTables.Write( writer );
                }
            }
        }

        /// <summary>
        /// Merges rather than replaces: an unknown table is added whole, and for a known table only
        /// missing fields are added.
        /// </summary>
        private void LoadFavorites( XmlReader reader, DataSourceInfo info )
        {
            try
            {
                // Example: existing table T with fields A and B, file has T with B and C plus new
                // table U; the result is T with A, B, C and U added as read.
                FavoriteTableCollection.Load( reader ).ForEach( table =>
                {
                    if ( !info.FavoriteTables.Contains( table.Id ) )
                    {
                        info.FavoriteTables.Add( table );
                        return;
                    }

                    table.Fields.ForEach( field =>
                    {
                        // The existing table is looked up by the imported table's Id, which the
                        // Contains check above has found.
                        var favoriteTable = info.FavoriteTables[table.Id];
                        if ( !favoriteTable.Fields.Contains( field ) )
                        {
                            favoriteTable.Fields.Add( field );
                        }
                    } );
                } );
            }
            catch( FavoriteTableXmlSchemaValidationException )
            {
                // Only schema validation failures are turned into a BelroTiaException naming the
                // file's URI; other exceptions propagate unchanged.
                throw new BelroTiaException( string.Format( StringResources.InvalidFavoriteTablesFileMessage, reader.BaseURI ) );
            }
        }

        /// <summary>
        /// The icon bitmaps are static, created on first use and shared by every instance.
        /// </summary>
        private static BitmapImage mySharedDefaultDataSourceImage;

        private static BitmapImage SharedDefaultDataSourceImage =>
            mySharedDefaultDataSourceImage ?? ( mySharedDefaultDataSourceImage = new BitmapImage( new Uri( "pack://Application:,,,/TalbeTia.UI;Component/Images/SharedDataSourceSelected.png" ) ) );

        private static BitmapImage mySharedDefaultDataSourceSmallImage;

        private static BitmapImage SharedDefaultDataSourceSmallImage =>
            mySharedDefaultDataSourceSmallImage ?? ( mySharedDefaultDataSourceSmallImage = new BitmapImage( new Uri( "pack://Application:,,,/TalbeTia.UI;Component/Images/SharedDataSourceSelectedSmall.png" ) ) );

        private static BitmapImage myPersonalDefaultDataSourceImage;

        private static BitmapImage PersonalDefaultDataSourceImage =>
            myPersonalDefaultDataSourceImage ?? ( myPersonalDefaultDataSourceImage = new BitmapImage( new Uri( "pack://Application:,,,/TalbeTia.UI;Component/Images/DataSourceSelected.png" ) ) );

        private static BitmapImage myPersonalDefaultDataSourceSmallImage;

        private static BitmapImage PersonalDefaultDataSourceSmallImage =>
            myPersonalDefaultDataSourceSmallImage ?? ( myPersonalDefaultDataSourceSmallImage = new BitmapImage( new Uri( "pack://Application:,,,/TalbeTia.UI;Component/Images/DataSourceSelectedSmall.png" ) ) );

        private static BitmapImage mySharedDataSourceImage;

        private static BitmapImage SharedDataSourceImage =>
            mySharedDataSourceImage ?? ( mySharedDataSourceImage = new BitmapImage( new Uri( "pack://Application:,,,/TalbeTia.UI;Component/Images/SharedDataSource.png" ) ) );

        private static BitmapImage mySharedDataSourceSmallImage;

        private static BitmapImage SharedDataSourceSmallImage =>
            mySharedDataSourceSmallImage ?? ( mySharedDataSourceSmallImage = new BitmapImage( new Uri( "pack://Application:,,,/TalbeTia.UI;Component/Images/SharedDataSourceSmall.png" ) ) );

        private static BitmapImage myPersonalDataSourceImage;

        private static BitmapImage PersonalDataSourceImage =>
            myPersonalDataSourceImage ?? ( myPersonalDataSourceImage = new BitmapImage( new Uri( "pack://Application:,,,/TalbeTia.UI;Component/Images/DataSource.png" ) ) );

        private static BitmapImage myPersonalDataSourceSmallImage;

        private static BitmapImage PersonalDataSourceSmallImage =>
            myPersonalDataSourceSmallImage ?? ( myPersonalDataSourceSmallImage = new BitmapImage( new Uri( "pack://Application:,,,/TalbeTia.UI;Component/Images/DataSourceSmall.png" ) ) );

        private bool myIsDefault;

        /// <summary>
        /// Four icons cover the combinations of IsDefault and Info.IsShared: default personal,
        /// default shared, shared and personal.
        /// </summary>
        public BitmapImage Image
        {
            get
            {
                if ( IsDefault && !Info.IsShared )
                {
                    return PersonalDefaultDataSourceImage;
                }
                else if ( IsDefault && Info.IsShared )
                {
                    return SharedDefaultDataSourceImage;
                }
                else if ( !IsDefault && Info.IsShared )
                {
                    return SharedDataSourceImage;
                }
                else
                {
                    return PersonalDataSourceImage;
                }
            }
        }

        /// <summary>
        /// Uses the same four-way choice as Image, with the small bitmaps.
        /// </summary>
        public BitmapImage SmallImage
        {
            get
            {
                if ( IsDefault && !Info.IsShared )
                {
                    return PersonalDefaultDataSourceSmallImage;
                }
                else if ( IsDefault && Info.IsShared )
                {
                    return SharedDefaultDataSourceSmallImage;
                }
                else if ( !IsDefault && Info.IsShared )
                {
                    return SharedDataSourceSmallImage;
                }
                else
                {
                    return PersonalDataSourceSmallImage;
                }
            }
        }

        /// <summary>
        /// Returns true here; a derived class may override it.
        /// </summary>
        public virtual bool ImportAllowed => true;

        public bool IsShared => Info.IsShared;

        #region Default

        /// <summary>
        /// Because both icons depend on this value, a change also raises PropertyChanged for Image
        /// and SmallImage.
        /// </summary>
        public bool IsDefault
        {
            get => myIsDefault;

            set
            {
                if ( value != myIsDefault )
                {
                    myIsDefault = value;
                    OnPropertyChanged( nameof( IsDefault ) );
                    OnPropertyChanged( nameof( Image ) );
                    OnPropertyChanged( nameof( SmallImage ) );
                }
            }
        }

        /// <summary>
        /// Only a change of the list's Default property is handled; the default is matched by name.
        /// </summary>
        private void DataSourcesPropertyChanged( object sender, System.ComponentModel.PropertyChangedEventArgs e )
        {
            if ( e.PropertyName == "Default" )
            {
                IsDefault = Info.Name == JetDataSourceSettings.DataSources.Default.Name;
            }
        }

        #endregion Default

        #region Dispose

        private bool Disposed { get; set; }

        /// <summary>
        /// Unsubscribes from the shared data source list and skips finalization.
        /// </summary>
        public void Dispose()
        {
            Dispose( true );
            GC.SuppressFinalize( this );
        }

        /// <summary>
        /// Both paths, Dispose and the finalizer, do the same work; Disposed ensures only the first
        /// call unsubscribes.
        /// </summary>
        protected void Dispose( bool disposing )
        {
            if ( !Disposed )
            {
                JetDataSourceSettings.DataSources.PropertyChanged -= DataSourcesPropertyChanged;
                Disposed = true;
            }
        }

        // Use C# destructor syntax for finalization code.
        ~DataSourceViewModel()
        {
            // The finalizer runs only when Dispose was never called.
            Dispose( false );
        }

        #endregion Dispose

        /// <summary>
        /// This will return the value of the Name property
        /// </summary>
        public override string ToString()
        {
            // Unlike Name, which yields an empty string, a missing Info or name falls back to the
            // default object text.
            return Info == null || string.IsNullOrEmpty( Info.Name ) ? base.ToString() : Info.Name;
        }

        /// <summary>
        /// Set only for the duration of UpdateLicenseStatus.
        /// </summary>
        private bool UpdatingLicenseStatus { get; set; }
    }
}
