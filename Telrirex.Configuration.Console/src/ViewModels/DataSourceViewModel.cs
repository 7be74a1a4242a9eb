using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Reflection;
using System.Windows;
using System.Windows.Media.Imaging;
using TalbeTia.UI.ViewModels;
using TalbeTia.UI.Windows;
using Telrirex.Configuration.Console.Resources;
using Telrirex.Configuration.Console.ViewModels.Ado;
using Telrirex.Configuration.Console.ViewModels.Cubes;
using Telrirex.Configuration.Console.ViewModels.Nav;
using Telrirex.Data.Shared;
using Telrirex.Data.Shared.Ado;
using Telrirex.Data.Shared.Cubes;
using Telrirex.Data.Shared.Nav;
using Telrirex.Services.Shared.Models;
using GartaDex;
using GartaDex.Resources;

namespace Telrirex.Configuration.Console.ViewModels
{
	/// <summary>
	/// This class provides the base implementation of the view model for the data source.
	/// That is, it exposes properties and commands to the UI, as well as encapsulates properties
	/// having to do with the underlying data source.
	/// </summary>
	[Obfuscation(Exclude = true)]
    internal class DataSourceViewModel : ViewModelBase, IDataErrorInfo
	{
		#region "Private Variables"

        /// <summary>
        /// Both images are static, so every data source view model shares one loaded bitmap per
        /// kind; they are created on first use and never reset.
        /// </summary>
        private static BitmapImage mySharedDataSourceImage;
	    private static BitmapImage myPersonalDataSourceImage;
		private ObservableCollection<UserViewModel> myUsers;
		private bool myIsAdvancedSectionExpanded;
		private bool myIsUsersSectionExpanded;
		private EnumViewModel<DataSourceType> myDataSourceType;
        private DataSourceSettingsScopeViewModel mySettingsScopes;

		#endregion  // Private Variables

		/// <summary>
		/// Gets the underlying data source.
		/// </summary>
		public DataSourceInfo DataSourceInfo { get; protected set; }


		#region "Properties"

		/// <summary>
		/// Gets/sets the ID of the data source.
		/// </summary>
		public long? Id
		{
			get { return this.DataSourceInfo.Id; }
			set
			{
				if (this.DataSourceInfo.Id != value)
				{
					this.DataSourceInfo.Id = value;
					this.OnPropertyChanged("Id");
				}
			}
		}

		/// <summary>
		/// Retrieves/Sets the name of this data source.
		/// </summary>
		public string Name
		{
			get
			{
				return this.DataSourceInfo.Name;
			}
			set
			{
				if (this.DataSourceInfo.Name != value)
				{
					// Renaming goes through Rename rather than assigning Name, so whatever Rename
					// does beyond storing the value happens on every change from the UI.
					this.DataSourceInfo.Rename(value);
					this.OnPropertyChanged("Name");
				}
			}
		}

		/// <summary>
		/// Retrieves/sets whether the data source is shared
		/// </summary>
		public bool IsShared
		{
			get { return this.DataSourceInfo.IsShared; }
			set
			{
				if (this.DataSourceInfo.IsShared != value)
				{
				    // The change is applied only after the user confirms; answering No leaves the
				    // data source unchanged and raises no notification, so a bound control keeps
				    // showing the old value until it re-reads the property.
				    var result = JetMessageBox.Show(ConsoleResources.ChangingSharedPropertyWarningMessage,
				        null, JetDialogIcon.Question, null, null, ConsoleResources.BelroTiaCaption, JetDialogButtons.YesNo);
				    
                    if (result == JetDialogResult.Yes)
				    {
				        JetLogger.Instance.Log(() => "Changing shared property...");

				        //Update shared property in source
				        DataSourceInfo.IsShared = value;

				        // Since "Users" are ignored for private data sources, we're going to clear the user list.
				        // Even if the user doesn't hit 'Save' we don't actually want users on private data sources.
                        if (!value)
				        {
				            // This clears the view model's list at once, before any save, so
				            // returning the source to shared later does not restore the removed
				            // users.
				            this.Users.Clear();
				        }

				        // When we change the 'isShared' status, we need to change the Settings scopes since what was
				        // previously shared is now private and vice versa.
				        this.UpdateScopes();
				        
				        this.OnPropertyChanged("IsShared");
				        // Image is derived from IsShared, so it needs its own change notice or the
				        // shared/personal icon stays stale.
				        this.OnPropertyChanged("Image");
				    }
				}
			}
		}

		/// <summary>
		/// Retrieves the users attached to this data source.
		/// </summary>
		public ObservableCollection<UserViewModel> Users
		{
			get
			{
				if (myUsers == null)
				{
					myUsers = new ObservableCollection<UserViewModel>();
				}

				return myUsers;
			}
		}

		/// <summary>
		/// Retrieves the data source type.
		/// </summary>
		public EnumViewModel<DataSourceType> Type
		{
			get
			{
				if (myDataSourceType == null)
				{
					// The enum wrapper is built once from the type at first access; later changes
					// to DataSourceInfo.Type are not reflected here.
					myDataSourceType = new EnumViewModel<DataSourceType>(this.DataSourceInfo.Type);
				}
				return myDataSourceType;
			}
		}

		/// <summary>
		/// Gets/Sets whether or not this data source displays empty tables
		/// </summary>
		public virtual bool DisplayEmptyTables
		{
			// These display settings are setting objects rather than plain bools; the view model
			// reads and writes their Value and leaves Scope to SaveScopes.
			get { return this.DataSourceInfo.DisplayEmptyTables.Value; }
			set
			{
				if (this.DataSourceInfo.DisplayEmptyTables.Value != value)
				{
					this.DataSourceInfo.DisplayEmptyTables.Value = value;
					this.OnPropertyChanged("DisplayEmptyTables");
				}
			}
		}

		/// <summary>
		/// Gets/sets whether this data source displays record counts.
		/// </summary>
		public virtual bool DisplayRecordCount
		{
			get { return this.DataSourceInfo.DisplayRecordCount.Value; }
			set
			{
				if (this.DataSourceInfo.DisplayRecordCount.Value != value)
				{
					this.DataSourceInfo.DisplayRecordCount.Value = value;
					this.OnPropertyChanged("DisplayRecordCount");
				}
			}
		}

		/// <summary>
		/// Gets/sets whether this data source uses favorites
		/// </summary>
		public virtual bool DisplayFavorites
		{
			get { return this.DataSourceInfo.DisplayFavorites.Value; }
			set
			{
				if (this.DataSourceInfo.DisplayFavorites.Value != value)
				{
					this.DataSourceInfo.DisplayFavorites.Value = value;
					this.OnPropertyChanged("DisplayFavorites");
				}
			}
		}

		/// <summary>
		/// Gets/sets whether a blank filter means an exact match for NULL values.
		/// </summary>
		public bool BlankFilterMatchesNull
		{
			get { return this.DataSourceInfo.BlankFilterMatchesNull.Value; }
			set
			{
				if (this.DataSourceInfo.BlankFilterMatchesNull.Value != value)
				{
					this.DataSourceInfo.BlankFilterMatchesNull.Value = value;
					this.OnPropertyChanged("BlankFilterMatchesNull");
				}
			}
		}

		/// <summary>
		/// Gets whether the advanced section is expanded or not.
		/// </summary>
		public bool IsAdvancedSectionExpanded
		{
			get { return myIsAdvancedSectionExpanded; }
			set
			{
				if (myIsAdvancedSectionExpanded != value)
				{
					myIsAdvancedSectionExpanded = value;
					this.OnPropertyChanged("IsAdvancedSectionExpanded");
				}
			}
		}

		/// <summary>
		/// Gets whether the user section is expanded or not.
		/// </summary>
		public bool IsUsersSectionExpanded
		{
			get { return myIsUsersSectionExpanded; }
			set
			{
				if (myIsUsersSectionExpanded != value)
				{
					myIsUsersSectionExpanded = value;
					this.OnPropertyChanged("IsUsersSectionExpanded");
				}
			}
		}

		/// <summary>
		/// Gets the Image for a datasource.
		/// </summary>
		public BitmapImage Image
		{
			get { return this.IsShared ? SharedDataSourceImage : PersonalDataSourceImage; }
		}
        
        public DataSourceSettingsScopeViewModel SettingsScopes
	    {
            // Created lazily with a reference back to this view model, so the scope list is built
            // only when first requested.
            get { return mySettingsScopes ?? (mySettingsScopes = new DataSourceSettingsScopeViewModel(this)); }
	    }


	    private static BitmapImage SharedDataSourceImage
        {
            get
            {
                if (mySharedDataSourceImage == null)
                {
                    mySharedDataSourceImage =
                        new BitmapImage(new Uri(@"pack://Application:,,,/TalbeTia.UI;Component/Images/SharedDataSource.png"));
                }

                return mySharedDataSourceImage;
            }
        }

        private static BitmapImage PersonalDataSourceImage
        {
            get
            {
                if (myPersonalDataSourceImage == null)
                {
                    myPersonalDataSourceImage =
                        new BitmapImage(new Uri(@"pack://Application:,,,/TalbeTia.UI;Component/Images/DataSource.png"));
                }

                return myPersonalDataSourceImage;
            }
        }


	    #endregion  // Properties

		#region "Constructors"

        /// <summary>
        /// Instantiates an instance of this class based on the given values.
        /// </summary>
        /// <param name="dataSource">The base data source.</param>
	    /// <param name="users">The list of users who have access to this data source.</param>
	    public DataSourceViewModel(DataSourceInfo dataSource, IEnumerable<UserViewModel> users)
	    {
	        // Every property reads through DataSourceInfo, so a null source is rejected here
	        // rather than failing later on first access.
	        if (dataSource == null)
	        {
	            throw new ArgumentNullException(nameof(dataSource));
	        }

            this.DataSourceInfo = dataSource;

            if (users != null)
            {
                // Users are copied into this view model's own collection; adding to or removing
                // from it later does not change the sequence passed in.
                foreach (var user in users)
                {
                    this.Users.Add(user);
                }
            }
	    }

		/// <summary>
		/// Creates a data source view model using the specified data source.
		/// </summary>
		/// <param name="dataSource">The data source.</param>
		/// <param name="users">The list of users who have access to this data source.</param>
		/// <returns>A data source view model if successfully created, null otherwise.</returns>
		public static DataSourceViewModel CreateDataSource(DataSourceInfo dataSource, IEnumerable<UserViewModel> users)
		{
			if (dataSource == null)
			{
				throw new ArgumentNullException(nameof(dataSource));
			}

		    JetLogger.Instance.Log(() => $"Data source type: {dataSource.Type}");

		    DataSourceViewModel viewModel = null;

			// Each case casts to the matching info subclass, so a source whose Type does not agree
			// with its runtime class throws InvalidCastException. A type with no case leaves the
			// result null, which is why callers must allow for null.
			switch (dataSource.Type)
			{
				case DataSourceType.Navision:
					viewModel = new ViewModels.Nav.NavCFrontDataSourceViewModel((NavCFrontDataSourceInfo)dataSource, users);
					break;

				case DataSourceType.Universal:
					viewModel = new ViewModels.Ado.AdoDataSourceViewModel((AdoDataSourceInfo)dataSource, users);
					break;

				case DataSourceType.GreatPlains:
					viewModel = new ViewModels.Ado.GpDataSourceViewModel((GpDataSourceInfo)dataSource, users);
					break;

				case DataSourceType.Warehouse:
				    viewModel = new ViewModels.Ado.WarehouseDataSourceViewModel((WarehouseDataSourceInfo)dataSource, users);
				    break;

                case DataSourceType.Cube:
                    viewModel = new ViewModels.Cubes.CubeDataSourceViewModel((CubeDataSourceInfo)dataSource, users);
                    break;

			    // The three web service types share one view model; the four SQL based types below
			    // share another.
			    case DataSourceType.NavisionWebService:
			    case DataSourceType.BusinessCentralWebServicesOnPrem:
                case DataSourceType.BusinessCentralWebServicesCloud:
			        viewModel = new ViewModels.Nav.NavWebServiceDataSourceViewModel((NavWebServiceDataSourceInfo) dataSource, users);
			        break;

                case DataSourceType.NavisionSqlMultitenant:
                case DataSourceType.BusinessCentralSql:
                case DataSourceType.BusinessCentralSqlMultitenant:
                case DataSourceType.NavisionSql:
			        viewModel = new ViewModels.Nav.NavSqlDataSourceViewModel((NavSqlDataSourceInfo) dataSource, users);
			        break;

			    case DataSourceType.NavisionRemoteDataService:
			        viewModel = new ViewModels.Nav.NavRemoteServiceDataSourceViewModel((NavRemoteServiceDataSourceInfo) dataSource, users);
			        break;

                case DataSourceType.GreatPlainsRemoteDataService:
			        viewModel = new ViewModels.Ado.GpRemoteServiceDataSourceViewModel(
			            (GpRemoteServiceDataSourceInfo) dataSource, users);
			        break;

			    case DataSourceType.WarehouseRemoteDataService:
			        viewModel = new ViewModels.Ado.WarehouseRemoteServiceDataSourceViewModel(
			            (WarehouseRemoteServiceDataSourceInfo) dataSource, users);
			        break;
			}

			return viewModel;
		}
     
        /// <summary>
        /// Writes the scope chosen in the UI for each listed setting back onto the setting objects
        /// of DataSourceInfo, found by property name through reflection.
        /// </summary>
        public void SaveScopes()
        {
            JetLogger.Instance.Log();

            var dataSourceType = this.DataSourceInfo.GetType();
            foreach (var setting in SettingsScopes.Settings)
            {
                // Collection entries name a SettingCollection<string> property on the data source
                // and a key within it; other entries name a setting property directly.
                var collection = setting as CollectionSettingScopeViewModel;
                if (collection != null)
                {
                    var settingCollection = (SettingCollection<string>) dataSourceType.GetRuntimeProperty(collection.CollectionName).GetValue(this.DataSourceInfo);
                    if (settingCollection.Values.Contains(setting.SettingPropertyName))
                    {// Don't create a new setting even if there's no existing setting...this collection is one we don't know about...scope is mostly irrelevant
                        // Only keys already in the collection are updated; a missing key is
                        // skipped rather than added.
                        settingCollection.Values[setting.SettingPropertyName].Value.Scope = setting.Scope;
                    }
                }
                else
                {//Single setting...find the property PropertyInfo and set it's Scope property
                    // Each single setting is expected to be a property of the runtime data source
                    // type whose own type has a Scope property; the value is set on the setting
                    // object held by DataSourceInfo.
                    var settingProperty = dataSourceType.GetRuntimeProperty(setting.SettingPropertyName);
                    settingProperty.PropertyType.GetRuntimeProperty("Scope").SetValue(settingProperty.GetValue(this.DataSourceInfo), setting.Scope);
                }
            }

            //Reload the scopes now so if they cancel again it's not a massive change.
            //If they don't, the new Scopes will be properly saved in the connection.
            SettingsScopes.ReloadScopes();
        }

        public void ReloadScopes()
        {
             JetLogger.Instance.Log();

            // Simply call the datasource settings object to reload values
            this.SettingsScopes.ReloadScopes();
        }

        /// <summary>
        /// With promptUser false the scopes are reset without asking; with true they are reset only
        /// on a Yes answer.
        /// </summary>
        public void ResetScopesToDefaults(bool promptUser)
        {
            JetLogger.Instance.Log();

            if (promptUser)
            {
                var result = JetMessageBox.Show(ConsoleResources.ResetScopesWarningMessage, null, JetDialogIcon.Question, null, null, ConsoleResources.BelroTiaCaption, JetDialogButtons.YesNo);
                if (result == JetDialogResult.Yes)
                {
                    this.UpdateScopes();
                }
            }
            else
            {
                this.UpdateScopes();
            }
        }

	    /// <summary>
	    /// Names are compared with IsEquivalentTo; a name with no caption here gives an empty
	    /// string, and derived types add their own names.
	    /// </summary>
	    public virtual string GetPropertyCaption(string propertyName)
	    {
	        if (string.IsNullOrEmpty(propertyName)) { throw new ArgumentNullException(nameof(propertyName));}

	        if (propertyName.IsEquivalentTo("DefaultCompany"))
	        {
	            return StringResources.DefaultCompanyPropertyCaption;
	        }

	        if (propertyName.IsEquivalentTo("DisplayEmptyTables"))
	        {
	            return StringResources.DisplayEmptyTablesPropertyCaption;
	        }

	        if (propertyName.IsEquivalentTo("DisplayRecordCount"))
	        {
	            return StringResources.DisplayRecordCountPropertyCaption;
	        }

	        if (propertyName.IsEquivalentTo("DisplayFavorites"))
			{
				return StringResources.DisplayFavoritesPropertyCaption;
			}

	        if (propertyName.IsEquivalentTo("BlankFilterMatchesNull"))
	        {
	            return StringResources.BlankFiltersMatchNullValuesPropertyCaption;
	        }

	        return string.Empty;
	    }

	    /// <summary>
	    /// Does nothing in the base class; types that keep scoped settings override it to rebuild
	    /// the scopes, which both IsShared and ResetScopesToDefaults rely on.
	    /// </summary>
	    protected virtual void UpdateScopes()
        {

        }

        #endregion  // Constructors

        #region IDataErrorInfo Members

        public virtual string Error
		{
			get { return string.Empty; }
		}

		public virtual string this[string propertyName]
		{
			get { return string.Empty; }
		}

		#endregion  // IDataErrorInfo Members
	}

    [Obfuscation(Exclude = true)]
    internal class SettingScopeViewModel : ViewModelBase
    {
	    private SettingScope myScope;

        public string SettingDisplayName { get; private set; }
        public string SettingPropertyName { get; private set; }
        public object SettingValue { get; private set; }

	    public SettingScope Scope
	    {
	        get { return myScope; }
	        set
	        {
	            if (myScope != value)
	            {
	                myScope = value;
	                OnPropertyChanged(nameof(Scope));
	            }
	        }
	    }
		public bool IsEditable { get; private set; }
	    public bool IsEncrypted { get; private set; }

	    public SettingScopeViewModel(string displayName, string propertyName, object value, SettingScope scope, bool isEditable, bool isEncrypted)
	    {
	        SettingDisplayName = displayName;
	        SettingPropertyName = propertyName;
	        Scope = scope;
	        IsEditable = isEditable;
	        IsEncrypted = isEncrypted;
            // An encrypted non-empty string is shown as a fixed mask and never exposed; an
            // encrypted null or empty value keeps its value so an unset setting still looks unset.
            if (IsEncrypted && !string.IsNullOrEmpty(value as string))
            {
                SettingValue = "*****";
            }
            else
            {
                SettingValue = value;
            }
        }
    }
}
