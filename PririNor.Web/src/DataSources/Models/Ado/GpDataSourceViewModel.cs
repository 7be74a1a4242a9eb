/*
 * This is the view model for a Great Plains data source, and it adds the Dynamics database name to
 * the shared ADO fields. The constructor that takes an info copies values out of a
 * GpDataSourceInfo for display. It exposes only whether a password exists, not the password
 * itself. The two Update methods write the edited values back into a GpDataSourceInfo, split into
 * authentication and connection fields, and reject any other info subtype. GetPropertyCaption
 * gives GP-specific captions for a few property names and passes the rest to the base class.
 */
namespace PririNor.Web.Areas.DataSources.Models.Ado
{
	using System.Reflection;
	using Telrirex.Data.Shared;
	using Telrirex.Data.Shared.Ado;
	using PririNor.Web.Areas.Accounts.Models;
	using GartaDex;
	using GartaDex.Resources;

	/// <summary>View model representing a data source of type <see cref="DataSourceType.GreatPlains"/>.</summary>
	[Obfuscation(Exclude = true)]
	public class GpDataSourceViewModel : AdoDataSourceViewModel
	{
		/// <summary>
		/// Holds the Dynamics database name, copied from and written back to the info's DynamicsDb.
		/// </summary>
		public string DynamicsDb { get; set; }

		/// <summary>Initializes a new instance of <see cref="GpDataSourceViewModel"/>.</summary>
		public GpDataSourceViewModel()
		{
		}

		/// <summary>Initializes a new instance of <see cref="GpDataSourceViewModel"/> using the specified <see cref="GpDataSourceInfo"/> and users.</summary>
		/// <param name="dataSourceInfo">Object containing the data source information.</param>
		/// <param name="users">Collection of associated users. Can be null.</param>
		internal GpDataSourceViewModel(GpDataSourceInfo dataSourceInfo, System.Collections.Generic.IEnumerable<IdentityViewModel> users) : base(dataSourceInfo, users)
		{
			// The base constructor has already run with this same argument by the time this check
			// is reached.
			if (dataSourceInfo == null) throw new System.ArgumentNullException("dataSourceInfo");

			this.DynamicsDb = dataSourceInfo.DynamicsDb;
			this.UserId = dataSourceInfo.UserId;
			// Only the presence of a password is recorded. A whitespace-only password, such as "
			// ", counts as not set.
			this.PasswordIsSet = !string.IsNullOrWhiteSpace(dataSourceInfo.Password);
			this.WindowsAuthentication = dataSourceInfo.WindowsAuthentication;
			this.Server = dataSourceInfo.Server;
		}

		internal override void UpdateAuthenticationInfo(DataSourceInfo dataSourceInfo)
		{
			if (dataSourceInfo == null) throw new System.ArgumentNullException("dataSourceInfo");

			GpDataSourceInfo asGpDataSourceInfo;
			// A different info subtype raises an ArgumentException that names both the expected
			// and the actual types.
			if ((asGpDataSourceInfo = dataSourceInfo as GpDataSourceInfo) == null)
				throw new System.ArgumentException(string.Format("Expected a {0}, received a {1} instead.", typeof (GpDataSourceInfo), dataSourceInfo.GetType()));
			
			asGpDataSourceInfo.UserId.Value = this.UserId;
			// A blank or whitespace password leaves the stored one in place, so saving the form
			// without retyping the password does not clear it. The user ID and the Windows
			// authentication flag are always overwritten.
			if (!string.IsNullOrWhiteSpace(this.Password)) asGpDataSourceInfo.Password.Value = this.Password;
			asGpDataSourceInfo.WindowsAuthentication.Value = this.WindowsAuthentication;
		}

		internal override void UpdateConnectionInfo(DataSourceInfo dataSourceInfo)
		{
			if (dataSourceInfo == null) throw new System.ArgumentNullException("dataSourceInfo");

			GpDataSourceInfo asGpDataSourceInfo;
			if ((asGpDataSourceInfo = dataSourceInfo as GpDataSourceInfo) == null)
				throw new System.ArgumentException(string.Format("Expected a {0}, received a {1} instead.", typeof (GpDataSourceInfo), dataSourceInfo.GetType()));
			
			asGpDataSourceInfo.Server.Value = this.Server;
			asGpDataSourceInfo.DynamicsDb.Value = this.DynamicsDb;
			// The server, Dynamics database and inherited DefaultCompany are written together as
			// the connection fields.
			asGpDataSourceInfo.DefaultCompany.Value = this.DefaultCompany;
		}

		internal override string GetPropertyCaption(string propertyName, DataSourceInfo info)
		{
			// Names are checked in order, and the first match wins. Any name not listed here gets
			// the base class caption.
			if (propertyName.IsEquivalentTo("WindowsAuthentication")) return StringResources.WindowsAuthenticationPropertyCaption;
			if (propertyName.IsEquivalentTo("FriendlyNames")) return StringResources.FriendlyNamesGpPropertyCaption;
			if (propertyName.IsEquivalentTo("FriendlyGroupName")) return StringResources.FriendlyNamesGroupGpPropertyCaption;
			if (propertyName.IsEquivalentTo("DynamicsDb")) return StringResources.DynamicsDbPropertyCaption;
			if (propertyName.IsEquivalentTo("UseNoLockHint")) return StringResources.AddNoLockCaption;
			return base.GetPropertyCaption(propertyName, info);
		}
	}
}
