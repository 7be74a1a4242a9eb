/*
 * This is the view model for a warehouse data source, and it uses only the inherited ADO fields
 * Server, Database, UserId, Password and WindowsAuthentication. It follows the same pattern as the
 * other ADO view models. The constructor copies values out of a WarehouseDataSourceInfo and
 * records only whether a password exists. The Update methods write the edited credentials and
 * connection fields back into a WarehouseDataSourceInfo and reject any other subtype.
 * GetPropertyCaption captions the connection and credential fields itself and leaves the rest to
 * the base class.
 */
namespace PririNor.Web.Areas.DataSources.Models.Ado
{
	using System.Reflection;
	using Telrirex.Data.Shared;
	using Telrirex.Data.Shared.Ado;
	using PririNor.Web.Areas.Accounts.Models;
	using GartaDex;
	using GartaDex.Resources;

	/// <summary>View model representing a data source of type <see cref="DataSourceType.Warehouse"/>.</summary>
	[Obfuscation(Exclude = true)]
	public class WarehouseDataSourceViewModel : AdoDataSourceViewModel
	{
		/// <summary>Initializes a new instance of <see cref="WarehouseDataSourceViewModel"/>.</summary>
		public WarehouseDataSourceViewModel()
		{
		}

		/// <summary>Initializes a new instance of <see cref="WarehouseDataSourceViewModel"/> using the specified <see cref="WarehouseDataSourceInfo"/> and users.</summary>
		/// <param name="dataSourceInfo">Object containing the data source information.</param>
		/// <param name="users">Collection of associated users. Can be null.</param>
		internal WarehouseDataSourceViewModel(WarehouseDataSourceInfo dataSourceInfo, System.Collections.Generic.IEnumerable<IdentityViewModel> users) : base(dataSourceInfo, users)
		{
			// The base constructor has already received this argument by the time this check runs.
			if (dataSourceInfo == null) throw new System.ArgumentNullException("dataSourceInfo");

			this.Server = dataSourceInfo.Server;
			this.Database = dataSourceInfo.Database;
			this.UserId = dataSourceInfo.UserId;
			// The test here is IsNullOrEmpty, so a whitespace-only password such as "  " counts as
			// set.
			this.PasswordIsSet = !string.IsNullOrEmpty(dataSourceInfo.Password);
			this.WindowsAuthentication = dataSourceInfo.WindowsAuthentication;
		}

		internal override void UpdateAuthenticationInfo(DataSourceInfo dataSourceInfo)
		{
			if (dataSourceInfo == null) throw new System.ArgumentNullException("dataSourceInfo");

			WarehouseDataSourceInfo asWarehouseDataSourceInfo;
			// A different info subtype raises an ArgumentException that names both types.
			if ((asWarehouseDataSourceInfo = dataSourceInfo as WarehouseDataSourceInfo) == null)
				throw new System.ArgumentException(string.Format("Expected a {0}, received a {1} instead.", typeof (WarehouseDataSourceInfo), dataSourceInfo.GetType()));

			asWarehouseDataSourceInfo.UserId.Value = this.UserId;
			// An empty password keeps the stored value, but a whitespace-only password replaces
			// it. The user ID and the Windows authentication flag are always written.
			if (!string.IsNullOrEmpty(this.Password)) asWarehouseDataSourceInfo.Password.Value = this.Password;
			asWarehouseDataSourceInfo.WindowsAuthentication.Value = this.WindowsAuthentication;
		}

		internal override void UpdateConnectionInfo(DataSourceInfo dataSourceInfo)
		{
			if (dataSourceInfo == null) throw new System.ArgumentNullException("dataSourceInfo");

			WarehouseDataSourceInfo asWarehouseDataSourceInfo;
			if ((asWarehouseDataSourceInfo = dataSourceInfo as WarehouseDataSourceInfo) == null)
				throw new System.ArgumentException(string.Format("Expected a {0}, received a {1} instead.", typeof (WarehouseDataSourceInfo), dataSourceInfo.GetType()));

			asWarehouseDataSourceInfo.Server.Value = this.Server;
			// Only the server and the database are connection fields for this type.
			asWarehouseDataSourceInfo.Database.Value = this.Database;
		}

		internal override string GetPropertyCaption(string propertyName, DataSourceInfo info)
		{
			// Names are checked in order, and any name that does not match falls through to the
			// base class caption.
			if (propertyName.IsEquivalentTo("Server")) return StringResources.ServerPropertyCaption;
			if (propertyName.IsEquivalentTo("Database")) return StringResources.DatabasePropertyCaption;
			if (propertyName.IsEquivalentTo("WindowsAuthentication")) return StringResources.WindowsAuthenticationPropertyCaption;
			if (propertyName.IsEquivalentTo("UserId")) return StringResources.UserIdPropertyCaption;
			if (propertyName.IsEquivalentTo("Password")) return StringResources.PasswordPropertyCaption;
			return base.GetPropertyCaption(propertyName, info);
		}
	}
}
