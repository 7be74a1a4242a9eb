/*
 * Maps ADO-style data source settings between a stored data source info object and an editable
 * view model, and adds two remote-service variants that carry server, port, instance, timeout and
 * certificate fields. Each constructor copies values out of the info so the form can show them.
 * The Update* overrides later write form values back through each setting's Value, and they throw
 * if given an info of the wrong concrete type. UpdateDataSource runs the write-back in this order:
 * authentication, connection, display, then settings. GetPropertyCaption maps a property name to a
 * localized caption, and each subclass checks its own names before falling through to the next
 * class up.
 */
using System;
using System.Collections.Generic;
using Telrirex.Data.Shared;
using Telrirex.Data.Shared.Ado;
using Telrirex.Services.Shared.Models;
using GartaDex;
using PririNor.Web.Areas.Accounts.Models;
using PririNor.Web.Helpers;

namespace PririNor.Web.Areas.DataSources.Models.Ado
{
	/// <summary>
	/// View model for an ADO data source form. The two subclasses below reuse its display, settings
	/// and caption logic and supply their own authentication and connection handling.
	/// </summary>
	[System.Reflection.Obfuscation(Exclude = true)]
	public class AdoDataSourceViewModel : DataSourceViewModel
	{
		public bool WindowsAuthentication { get; set; }
		public string FriendlyGroupName { get; set; }
		public bool FriendlyNames { get; set; }
		public SchemaObjectDisplayFormat FriendlyNameDisplayFormat { get; set; }
		public bool TrimTrailingSpaces { get; set; }
		public bool CaseSensitiveSchema { get; set; }
		public bool ShowBinaryFieldsInDrilldown { get; set; }
		/// <summary>
		/// Port, Instance, Timeout and AllowedCertificateThumbprint are filled only by the
		/// remote-service subclasses' constructors and written back in their UpdateConnectionInfo
		/// overrides; this class's own constructor and update methods do not touch them.
		/// </summary>
		public int Port { get; set; }
		public string Instance { get; set; }
		public int Timeout { get; set; }
		public string AllowedCertificateThumbprint { get; set; }

		/// <summary>
		/// Leaves every property at its default, for callers that set the properties afterwards.
		/// </summary>
		public AdoDataSourceViewModel()
		{
		}

		/// <summary>
		/// Copies the stored display and settings values so the form opens showing the current
		/// configuration. base(dataSourceInfo, users) runs before the null check below, so a null
		/// info reaches the base constructor first.
		/// </summary>
		internal AdoDataSourceViewModel(AdoDataSourceInfo dataSourceInfo, IEnumerable<IdentityViewModel> users)
			: base(dataSourceInfo, users)
		{
			if (dataSourceInfo == null)
			{
				throw new ArgumentNullException("dataSourceInfo");
			}

			FriendlyNames = dataSourceInfo.FriendlyNames;
			FriendlyGroupName = dataSourceInfo.FriendlyGroupName;
			FriendlyNameDisplayFormat = dataSourceInfo.FriendlyNameDisplayFormat;
			// The cast makes this read BlankFilterMatchesNull through DataSourceInfo's member, not
			// through any member of the same name declared on AdoDataSourceInfo.
			BlankFilterMatchesNull = ((DataSourceInfo)dataSourceInfo).BlankFilterMatchesNull;
			ShowBinaryFieldsInDrilldown = dataSourceInfo.ShowBinaryFieldsInDrilldown;
			CaseSensitiveSchema = dataSourceInfo.CaseSensitiveSchema;
			TrimTrailingSpaces = dataSourceInfo.TrimTrailingSpaces;
			CommandTimeout = dataSourceInfo.CommandTimeout;
			UseNoLockHint = dataSourceInfo.UseNoLockHint;
		}

		/// <summary>
		/// Writes the three friendly-name values after the base class has written its display
		/// values, so these assignments win if the base writes the same settings.
		/// </summary>
		internal override void UpdateDisplayInfo(DataSourceInfo dataSourceInfo)
		{
			if (dataSourceInfo == null)
			{
				throw new ArgumentNullException("dataSourceInfo");
			}

			// The result of the as-cast is used only after the is-check below has thrown for any
			// other type, so info is never null when it is dereferenced.
			AdoDataSourceInfo info = dataSourceInfo as AdoDataSourceInfo;

			if (!(dataSourceInfo is AdoDataSourceInfo))
			{
				throw new ArgumentException(string.Format("Expected a {0}, received a {1} instead.", typeof(AdoDataSourceInfo), dataSourceInfo.GetType()));
			}

			base.UpdateDisplayInfo(info);

			info.FriendlyNames.Value = FriendlyNames;
			info.FriendlyGroupName.Value = FriendlyGroupName;
			info.FriendlyNameDisplayFormat.Value = FriendlyNameDisplayFormat;
		}

		/// <summary>
		/// Writes the ADO query settings before calling the base, which is the reverse of
		/// UpdateDisplayInfo's order. A base write to the same setting would therefore replace
		/// these values.
		/// </summary>
		internal override void UpdateSettingsInfo(DataSourceInfo dataSourceInfo)
		{
			if (dataSourceInfo == null)
			{
				throw new ArgumentNullException("dataSourceInfo");
			}

			AdoDataSourceInfo info = dataSourceInfo as AdoDataSourceInfo;

			if (!(dataSourceInfo is AdoDataSourceInfo))
			{
				throw new ArgumentException(string.Format("Expected a {0}, received a {1} instead.", typeof(AdoDataSourceInfo), dataSourceInfo.GetType()));
			}

			info.CommandTimeout.Value = CommandTimeout;
			info.TrimTrailingSpaces.Value = TrimTrailingSpaces;
			info.CaseSensitiveSchema.Value = CaseSensitiveSchema;
			((DataSourceInfo)info).BlankFilterMatchesNull.Value = BlankFilterMatchesNull;
			info.ShowBinaryFieldsInDrilldown.Value = ShowBinaryFieldsInDrilldown;
			info.UseNoLockHint.Value = UseNoLockHint;
			base.UpdateSettingsInfo(info);
		}

		/// <summary>
		/// Applies the whole form in four steps. For the remote-service view models, the
		/// authentication and connection steps are their overrides below, which demand a narrower
		/// info type than the check here. Display and settings always come from this class, and
		/// each step repeats its own type check.
		/// </summary>
		internal override void UpdateDataSource(DataSourceInfo dataSourceInfo)
		{
			if (!(dataSourceInfo is AdoDataSourceInfo))
			{
				throw new ArgumentException(string.Format("Expected a {0}, received a {1} instead.", typeof(AdoDataSourceInfo), dataSourceInfo.GetType()));
			}

			UpdateAuthenticationInfo(dataSourceInfo);
			UpdateConnectionInfo(dataSourceInfo);
			UpdateDisplayInfo(dataSourceInfo);
			UpdateSettingsInfo(dataSourceInfo);
		}

		/// <summary>
		/// Tests the name against each known property in turn and returns the first matching
		/// resource caption. A name that none of these match is passed to base.GetPropertyCaption.
		/// Subclasses run their own checks first, so their captions take precedence over these.
		/// </summary>
		internal override string GetPropertyCaption(string propertyName, DataSourceInfo info)
		{
			if (propertyName.IsEquivalentTo("Server"))
			{
				return GartaDex.Resources.StringResources.ServerPropertyCaption;
			}

			if (propertyName.IsEquivalentTo("UserId"))
			{
				return GartaDex.Resources.StringResources.UserIdPropertyCaption;
			}

			if (propertyName.IsEquivalentTo("Password"))
			{
				return GartaDex.Resources.StringResources.PasswordPropertyCaption;
			}

			if (propertyName.IsEquivalentTo("AdoConnectionString"))
			{
				return GartaDex.Resources.StringResources.ConnectionStringPropertyCaption;
			}

			if (propertyName.IsEquivalentTo("FriendlyNames"))
			{
				return GartaDex.Resources.StringResources.FriendlyNamesAdoPropertyCaption;
			}

			if (propertyName.IsEquivalentTo("FriendlyGroupName"))
			{
				return GartaDex.Resources.StringResources.FriendlyNamesGroupAdoPropertyCaption;
			}

			if (propertyName.IsEquivalentTo("FriendlyNameDisplayFormat"))
			{
				return GartaDex.Resources.StringResources.FriendlyNameDisplayFormatPropertyCaption;
			}

			if (propertyName.IsEquivalentTo("TrimTrailingSpaces"))
			{
				return GartaDex.Resources.StringResources.TrimTrailingSpacesPropertyCaption;
			}

			if (propertyName.IsEquivalentTo("CaseSensitiveSchema"))
			{
				return GartaDex.Resources.StringResources.CaseSensitiveSchemaPropertyCaption;
			}

			if (propertyName.IsEquivalentTo("CommandTimeout"))
			{
				return GartaDex.Resources.StringResources.CommandTimeoutPropertyCaption;
			}

			if (propertyName.IsEquivalentTo("QuotePrefix"))
			{
				return GartaDex.Resources.StringResources.QuotePrefixPropertyCaption;
			}

			if (propertyName.IsEquivalentTo("QuoteSuffix"))
			{
				return GartaDex.Resources.StringResources.QuoteSuffixPropertyCaption;
			}

			if (propertyName.IsEquivalentTo("LikePercent"))
			{
				return GartaDex.Resources.StringResources.LikePercentPropertyCaption;
			}

			if (propertyName.IsEquivalentTo("LikeUnderscore"))
			{
				return GartaDex.Resources.StringResources.LikeUnderscorePropertyCaption;
			}

			if (propertyName.IsEquivalentTo("EscapePercentPrefix"))
			{
				return GartaDex.Resources.StringResources.EscapePercentPrefixPropertyCaption;
			}

			if (propertyName.IsEquivalentTo("EscapePercentSuffix"))
			{
				return GartaDex.Resources.StringResources.EscapePercentSuffixPropertyCaption;
			}

			if (propertyName.IsEquivalentTo("EscapeUnderscorePrefix"))
			{
				return GartaDex.Resources.StringResources.EscapeUnderscorePrefixPropertyCaption;
			}

			if (propertyName.IsEquivalentTo("EscapeUnderscoreSuffix"))
			{
				return GartaDex.Resources.StringResources.EscapeUnderscoreSuffixPropertyCaption;
			}

			if (propertyName.IsEquivalentTo("DatePrefix"))
			{
				return GartaDex.Resources.StringResources.DatePrefixPropertyCaption;
			}

			if (propertyName.IsEquivalentTo("DateSuffix"))
			{
				return GartaDex.Resources.StringResources.DateSuffixPropertyCaption;
			}

			if (propertyName.IsEquivalentTo("DateFormat"))
			{
				return GartaDex.Resources.StringResources.DateFormatPropertyCaption;
			}

			if (propertyName.IsEquivalentTo("DBTrue"))
			{
				return GartaDex.Resources.StringResources.DbTruePropertyCaption;
			}

			if (propertyName.IsEquivalentTo("DBFalse"))
			{
				return GartaDex.Resources.StringResources.DbFalsePropertyCaption;
			}

			if (propertyName.IsEquivalentTo("TrimFormatString"))
			{
				return GartaDex.Resources.StringResources.TrimFormatStringPropertyCaption;
			}

			if (propertyName.IsEquivalentTo("ShowBinaryFieldsInDrilldown"))
			{
				return GartaDex.Resources.StringResources.ShowBinaryFieldsInDrilldownPropertyCaption;
			}

			if (propertyName.IsEquivalentTo("UnicodeLiteralEscape"))
			{
				return GartaDex.Resources.StringResources.UnicodeLiteralEscapePropertyCaption;
			}

			return base.GetPropertyCaption(propertyName, info);
		}
	}

	/// <summary>
	/// View model for the warehouse remote-service source. It inherits the ADO display and settings
	/// handling and adds the service connection fields.
	/// </summary>
	[System.Reflection.Obfuscation(Exclude = true)]
	public class WarehouseRemoteDataServiceDataSourceViewModel : AdoDataSourceViewModel
	{
		public WarehouseRemoteDataServiceDataSourceViewModel()
		{
		}

		/// <summary>
		/// Loads credentials and connection values for editing without copying the stored password
		/// into the model. Password starts empty, and PasswordIsSet only records whether a
		/// non-blank password is stored; for example, a stored value of three spaces gives false.
		/// </summary>
		internal WarehouseRemoteDataServiceDataSourceViewModel(WarehouseRemoteServiceDataSourceInfo dataSourceInfo, IEnumerable<IdentityViewModel> users)
			: base(dataSourceInfo, users)
		{
			if (dataSourceInfo == null)
			{
				throw new ArgumentNullException("dataSourceInfo");
			}

			// DefaultDomain comes from the current session rather than from the info.
			DefaultDomain = SessionWrapper.Domain;
			UserId = ((WarehouseDataSourceInfoBase)dataSourceInfo).UserId;
			Password = String.Empty;
			PasswordIsSet = !String.IsNullOrWhiteSpace(((WarehouseDataSourceInfoBase)dataSourceInfo).Password);
			Server = ((WarehouseDataSourceInfoBase)dataSourceInfo).Server;
			Port = dataSourceInfo.Port;
			Instance = dataSourceInfo.Instance;
			Timeout = dataSourceInfo.Timeout;
			AllowedCertificateThumbprint = dataSourceInfo.AllowedCertificateThumbprint;
		}

		/// <summary>
		/// Writes UserId every time but writes the password only when the form supplied a non-blank
		/// one. Leaving the field empty, as the constructor sets it, keeps the stored password; for
		/// example, a Password of "" or " " leaves the old value in place.
		/// </summary>
		internal override void UpdateAuthenticationInfo(DataSourceInfo dataSourceInfo)
		{
			if (dataSourceInfo == null)
			{
				throw new ArgumentNullException("dataSourceInfo");
			}

			if (!(dataSourceInfo is WarehouseRemoteServiceDataSourceInfo))
			{
				throw new ArgumentException(string.Format("Expected a {0}, received a {1} instead.", typeof(WarehouseRemoteServiceDataSourceInfo), dataSourceInfo.GetType()));
			}

			var info = (WarehouseRemoteServiceDataSourceInfo)dataSourceInfo;

			((WarehouseDataSourceInfoBase)info).UserId.Value = UserId;
			if (!String.IsNullOrWhiteSpace(Password))
			{
				((WarehouseDataSourceInfoBase)info).Password.Value = Password;
			}
		}

		/// <summary>
		/// Writes the server and service connection fields. Unlike the GP variant, it does not
		/// write DefaultCompany.
		/// </summary>
		internal override void UpdateConnectionInfo(DataSourceInfo dataSourceInfo)
		{
			if (dataSourceInfo == null)
			{
				throw new ArgumentNullException("dataSourceInfo");
			}

			WarehouseRemoteServiceDataSourceInfo info = dataSourceInfo as WarehouseRemoteServiceDataSourceInfo;

			if (!(dataSourceInfo is WarehouseRemoteServiceDataSourceInfo))
			{
				throw new ArgumentException(string.Format("Expected a {0}, received a {1} instead.", typeof(WarehouseRemoteServiceDataSourceInfo), dataSourceInfo.GetType()));
			}

			((WarehouseDataSourceInfoBase)info).Server.Value = Server;
			info.Port.Value = Port;
			info.Instance.Value = Instance;
			info.Timeout.Value = Timeout;
			info.AllowedCertificateThumbprint.Value = AllowedCertificateThumbprint;
		}

		/// <summary>
		/// Overrides only the captions for Instance, Port and Timeout. Any other name, such as
		/// "DBTrue", falls through to AdoDataSourceViewModel's list.
		/// </summary>
		internal override string GetPropertyCaption(string propertyName, DataSourceInfo info)
		{
			if (propertyName.IsEquivalentTo("Instance"))
			{
				return GartaDex.Resources.StringResources.WebServiceInstancePropertyCaption;
			}

			if (propertyName.IsEquivalentTo("Port"))
			{
				return GartaDex.Resources.StringResources.PortPropertyCaption;
			}

			if (propertyName.IsEquivalentTo("Timeout"))
			{
				return GartaDex.Resources.StringResources.WebServiceTimeoutPropertyCaption;
			}

			return base.GetPropertyCaption(propertyName, info);
		}
	}

	/// <summary>
	/// Same shape as the warehouse variant but backed by GpRemoteServiceDataSourceInfo. It also
	/// writes the default company and uses GP-specific friendly-name captions.
	/// </summary>
	[System.Reflection.Obfuscation(Exclude = true)]
	public class GpRemoteDataServiceDataSourceViewModel : AdoDataSourceViewModel
	{
		public GpRemoteDataServiceDataSourceViewModel()
		{
		}

		/// <summary>
		/// Mirrors the warehouse constructor: Password starts blank with a PasswordIsSet flag, the
		/// domain comes from the session, and UserId, Password and Server are read through
		/// GpDataSourceInfoBase.
		/// </summary>
		internal GpRemoteDataServiceDataSourceViewModel(GpRemoteServiceDataSourceInfo dataSourceInfo, IEnumerable<IdentityViewModel> users)
			: base(dataSourceInfo, users)
		{
			if (dataSourceInfo == null)
			{
				throw new ArgumentNullException("dataSourceInfo");
			}

			DefaultDomain = SessionWrapper.Domain;
			UserId = ((GpDataSourceInfoBase)dataSourceInfo).UserId;
			Password = String.Empty;
			PasswordIsSet = !String.IsNullOrWhiteSpace(((GpDataSourceInfoBase)dataSourceInfo).Password);
			Server = ((GpDataSourceInfoBase)dataSourceInfo).Server;
			Port = dataSourceInfo.Port;
			Instance = dataSourceInfo.Instance;
			Timeout = dataSourceInfo.Timeout;
			AllowedCertificateThumbprint = dataSourceInfo.AllowedCertificateThumbprint;
		}

		/// <summary>
		/// Follows the same password rule as the warehouse override: a blank Password keeps the
		/// stored one, while UserId is always overwritten.
		/// </summary>
		internal override void UpdateAuthenticationInfo(DataSourceInfo dataSourceInfo)
		{
			if (dataSourceInfo == null)
			{
				throw new ArgumentNullException("dataSourceInfo");
			}

			if (!(dataSourceInfo is GpRemoteServiceDataSourceInfo))
			{
				throw new ArgumentException(string.Format("Expected a {0}, received a {1} instead.", typeof(GpRemoteServiceDataSourceInfo), dataSourceInfo.GetType()));
			}

			var info = (GpRemoteServiceDataSourceInfo)dataSourceInfo;

			((GpDataSourceInfoBase)info).UserId.Value = UserId;
			if (!String.IsNullOrWhiteSpace(Password))
			{
				((GpDataSourceInfoBase)info).Password.Value = Password;
			}
		}

		/// <summary>
		/// Besides the server and service fields, this also copies DefaultCompany, a member
		/// inherited from a base view model, onto the info.
		/// </summary>
		internal override void UpdateConnectionInfo(DataSourceInfo dataSourceInfo)
		{
			if (dataSourceInfo == null)
			{
				throw new ArgumentNullException("dataSourceInfo");
			}

			GpRemoteServiceDataSourceInfo info = dataSourceInfo as GpRemoteServiceDataSourceInfo;

			if (!(dataSourceInfo is GpRemoteServiceDataSourceInfo))
			{
				throw new ArgumentException(string.Format("Expected a {0}, received a {1} instead.", typeof(GpRemoteServiceDataSourceInfo), dataSourceInfo.GetType()));
			}

			((GpDataSourceInfoBase)info).Server.Value = Server;
			((DataSourceInfo)info).DefaultCompany.Value = DefaultCompany;
			info.Port.Value = Port;
			info.Instance.Value = Instance;
			info.Timeout.Value = Timeout;
			info.AllowedCertificateThumbprint.Value = AllowedCertificateThumbprint;
		}

		/// <summary>
		/// These names are checked before the ADO list. For "FriendlyNames" this returns
		/// FriendlyNamesGpPropertyCaption and never reaches the ADO caption, while "Server" still
		/// falls through to ServerPropertyCaption.
		/// </summary>
		internal override string GetPropertyCaption(string propertyName, DataSourceInfo info)
		{
			if (propertyName.IsEquivalentTo("FriendlyNames"))
			{
				return GartaDex.Resources.StringResources.FriendlyNamesGpPropertyCaption;
			}

			if (propertyName.IsEquivalentTo("FriendlyGroupName"))
			{
				return GartaDex.Resources.StringResources.FriendlyNamesGroupGpPropertyCaption;
			}

			if (propertyName.IsEquivalentTo("Instance"))
			{
				return GartaDex.Resources.StringResources.WebServiceInstancePropertyCaption;
			}

			if (propertyName.IsEquivalentTo("Port"))
			{
				return GartaDex.Resources.StringResources.PortPropertyCaption;
			}

			if (propertyName.IsEquivalentTo("Timeout"))
			{
				return GartaDex.Resources.StringResources.WebServiceTimeoutPropertyCaption;
			}

			return base.GetPropertyCaption(propertyName, info);
		}
	}
}
