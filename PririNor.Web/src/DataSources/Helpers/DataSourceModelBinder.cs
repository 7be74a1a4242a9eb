/*
 * This model binder chooses the concrete data source view model class from the posted
 * "dataSource.Type" value before default binding runs. BindModel reads the value as an integer and
 * maps it to a view model type. It then checks that the session holds the license for that type.
 * Last, it swaps the binding metadata so that DefaultModelBinder creates and fills that class
 * instead of the declared parameter type. The order matters: an unknown type fails in the mapping
 * before licensing is checked, and an unlicensed type fails before any property is bound.
 */
namespace PririNor.Web.Areas.DataSources.Helpers
{
	using System.Reflection;
	using System.Web.Mvc;
	using Telrirex.Data.Shared.Nav;
	using PririNor.Web.Areas.DataSources.Models.Ado;
	using PririNor.Web.Areas.DataSources.Models.Cubes;
	using PririNor.Web.Areas.DataSources.Models.Nav;
	using PririNor.Web.Helpers;
	using GartaDex;
	using GartaDex.Resources;

	[Obfuscation(Exclude = true)]
	public class DataSourceModelBinder : DefaultModelBinder
	{
		private const string DataSourceTypePropertyName = "dataSource.Type";

		public override object BindModel(ControllerContext controllerContext, ModelBindingContext bindingContext)
		{
			var dataSourceTypeValueProviderResult = bindingContext.ValueProvider.GetValue(DataSourceTypePropertyName);
	
			// When no type value is posted, the declared model type is bound unchanged.
			if(dataSourceTypeValueProviderResult == null) return base.BindModel(controllerContext, bindingContext);

			// If the value is not numeric, the conversion throws. An integer with no matching enum
			// member still casts, and it then fails in the mapping's default case.
			var dataSourceType = (DataSourceType) dataSourceTypeValueProviderResult.ConvertTo(typeof (int));
			var dataSourceViewModelType = GetDataSourceViewModelType(dataSourceType);
			ValidateDataSourceLicensing(dataSourceType);
			// The metadata is built with no existing model instance. With metadata for the
			// concrete type in place, the base binder creates an instance of that type and binds
			// its properties, including the ones found only on the subclass.
			bindingContext.ModelMetadata = ModelMetadataProviders.Current.GetMetadataForType(null, dataSourceViewModelType);

			return base.BindModel(controllerContext, bindingContext);
		}

		/// <summary>
		/// Several enum members share one view model. The SQL types and the on-premises web service
		/// types use the SQL view model, while the older web service, cloud and BusinessCentral
		/// types use the web service view model.
		/// </summary>
		private System.Type GetDataSourceViewModelType(DataSourceType dataSourceType)
		{
			switch (dataSourceType)
			{
				case DataSourceType.NavisionSql:
				case DataSourceType.NavWebServices:
				case DataSourceType.BusinessCentralSql:
				case DataSourceType.BusinessCentralWebServicesOnPrem:
					return typeof (NavSqlDataSourceViewModel);
				case DataSourceType.NavisionWebService:
				case DataSourceType.BusinessCentralWebServicesCloud:
				case DataSourceType.BusinessCentral:
					return typeof (NavWebServiceDataSourceViewModel);
				case DataSourceType.GreatPlains:
					return typeof (GpDataSourceViewModel);
				case DataSourceType.GreatPlainsRemoteDataService:
					return typeof (GpRemoteDataServiceDataSourceViewModel);
				case DataSourceType.Cube:
					return typeof (CubeDataSourceViewModel);
				case DataSourceType.Warehouse:
					return typeof (WarehouseDataSourceViewModel);
				case DataSourceType.WarehouseRemoteDataService:
					return typeof (WarehouseRemoteDataServiceDataSourceViewModel);
				case DataSourceType.NavisionRemoteDataService:
					return typeof (NavRemoteDataServiceDataSourceViewModel);
				default:
					// An enum value with no view model throws, and the property name is the
					// message.
					throw new System.InvalidOperationException(DataSourceTypePropertyName);
			}
		}

		/// <summary>
		/// Each group of data source types checks its own license flag on the session, and a
		/// missing license throws with the unlicensed message.
		/// </summary>
		private void ValidateDataSourceLicensing(DataSourceType dataSourceType)
		{
			switch (dataSourceType)
			{
				case DataSourceType.NavisionSql:
				case DataSourceType.NavisionWebService:
				case DataSourceType.NavWebServices:
				case DataSourceType.NavisionRemoteDataService:
					if (!SessionWrapper.IsNavLicensed) throw new System.InvalidOperationException(StringResources.UnlicensedMessage);
					break;
				case DataSourceType.BusinessCentralSql:
				case DataSourceType.BusinessCentralWebServicesCloud:
				case DataSourceType.BusinessCentralWebServicesOnPrem:
					if (!SessionWrapper.IsBusinessCentralLicensed) throw new System.InvalidOperationException(StringResources.UnlicensedMessage);
					break;
				case DataSourceType.GreatPlains:
				case DataSourceType.GreatPlainsRemoteDataService:
					if (!SessionWrapper.IsGpLicensed) throw new System.InvalidOperationException(StringResources.UnlicensedMessage);
					break;
				case DataSourceType.Warehouse:
				case DataSourceType.Cube:
				case DataSourceType.WarehouseRemoteDataService:
					if (!SessionWrapper.IsEnterpriseLicensed) throw new System.InvalidOperationException(StringResources.UnlicensedMessage);
					break;
			}
		}
	}
}
