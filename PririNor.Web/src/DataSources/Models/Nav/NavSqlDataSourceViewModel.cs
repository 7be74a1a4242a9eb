/*
 * Carries the settings of a Nav data source reached over SQL between the stored
 * NavSqlDataSourceInfo and the editing form. The internal constructor copies stored values in,
 * blanks both passwords and keeps only a flag for whether each one was set. The Update* overrides
 * later write the edited values back, each handling its own group of fields, with
 * NavDataSourceViewModel handling shared ones. The multitenant fields are read and written only
 * when the info's Type is one of the two multitenant SQL types. For other types they keep their
 * defaults and the stored multitenant values are left as they were.
 */
namespace PririNor.Web.Areas.DataSources.Models.Nav
{
	using System;
	using System.Collections.Generic;
	using System.Reflection;
	using System.Web.Mvc;
	using Telrirex.Data.Shared;
	using Telrirex.Data.Shared.Nav;
	using PririNor.Web.Areas.Accounts.Models;
	using GartaDex;
	using GartaDex.Resources;

	[Obfuscation(Exclude = true)]
	public class NavSqlDataSourceViewModel : NavDataSourceViewModel
	{
		/// <summary>
		/// Cache for AuthenticationTypes. It stays null until the getter first runs, and from then
		/// on the same list instance is returned.
		/// </summary>
		private List<DropdownItemViewModel> myAuthenticationTypes;

		private List<DropdownItemViewModel> myUserRoleTypes;

		public NavSqlAuthenticationType AuthenticationType { get; set; }
		public NavSqlUserRoleType UserRoleType { get; set; }

		/// <summary>
		/// These Multitenant* properties mirror the info's MultitenantApp* members and are filled
		/// only for the two multitenant data source types.
		/// </summary>
		public NavSqlAuthenticationType MultitenantAuthenticationType { get; set; }
		public string MultitenantUserId { get; set; }
		public string MultitenantPassword { get; set; }

		public string MultitenantServer { get; set; }
		public int MultitenantCommandTimeout { get; set; }
		public string MultitenantDatabase { get; set; }

		/// <summary>
		/// True when the stored multitenant password is non-blank. The form can then show that a
		/// password exists even though MultitenantPassword itself is always sent out empty.
		/// </summary>
		public bool MultitenantPasswordIsSet { get; set; }

		public List<DropdownItemViewModel> AuthenticationTypes
		{
			get
			{
				if (myAuthenticationTypes == null)
				{
					myAuthenticationTypes = new List<DropdownItemViewModel>();

					// Each item's value is the enum's integer in decimal form (format "D"), so a
					// posted value parses back to the enum, and its text is the translated enum
					// name. The order of these Add calls is the order shown in the dropdown.
					myAuthenticationTypes.Add(new DropdownItemViewModel(((Int32) NavSqlAuthenticationType.WindowsCurrentUser).ToString("D"), NavSqlAuthenticationType.WindowsCurrentUser.GetTranslatedValue(false)));
					myAuthenticationTypes.Add(new DropdownItemViewModel(((Int32) NavSqlAuthenticationType.SqlServer).ToString("D"), NavSqlAuthenticationType.SqlServer.GetTranslatedValue(false)));
					myAuthenticationTypes.Add(new DropdownItemViewModel(((Int32) NavSqlAuthenticationType.WindowsOtherUser).ToString("D"), NavSqlAuthenticationType.WindowsOtherUser.GetTranslatedValue(false)));
				}

				return myAuthenticationTypes;
			}
		}

		public List<DropdownItemViewModel> UserRoleTypes
		{
			get
			{
				if (myUserRoleTypes == null)
				{
					// Built and cached the same way as AuthenticationTypes, offering two role
					// types.
					myUserRoleTypes = new List<DropdownItemViewModel>();

					myUserRoleTypes.Add(new DropdownItemViewModel(((Int32) NavSqlUserRoleType.NavUser).ToString("D"), NavSqlUserRoleType.NavUser.GetTranslatedValue(false)));
					myUserRoleTypes.Add(new DropdownItemViewModel(((Int32) NavSqlUserRoleType.WindowsCurrentUser).ToString("D"), NavSqlUserRoleType.WindowsCurrentUser.GetTranslatedValue(false)));
				}

				return myUserRoleTypes;
			}
		}

		public IEnumerable<string> Databases { get; }

		/// <summary>
		/// Leaves every value at its default; MVC model binding needs a public parameterless
		/// constructor to create the model from posted values.
		/// </summary>
		public NavSqlDataSourceViewModel() { }

		internal NavSqlDataSourceViewModel(NavSqlDataSourceInfo dataSourceInfo, IEnumerable<IdentityViewModel> users) : base(dataSourceInfo, users)
		{
			// The base constructor has already received dataSourceInfo before this check runs.
			if (dataSourceInfo == null)
			{
				throw new ArgumentNullException("dataSourceInfo");
			}

			AuthenticationType = dataSourceInfo.AuthenticationType.Value;
			UserRoleType = dataSourceInfo.UserRoleType.Value;
			NavUserId = dataSourceInfo.NavUserId.Value;
			// The password is never sent back to the form: NavPassword starts empty and
			// NavPasswordIsSet records whether a non-blank one is stored, so a stored value of
			// only spaces counts as not set.
			NavPassword = string.Empty;
			NavPasswordIsSet = !string.IsNullOrWhiteSpace(dataSourceInfo.NavPassword);

			Server = dataSourceInfo.Server;
			Database = dataSourceInfo.Database;
			CommandTimeout = dataSourceInfo.CommandTimeout;
			UseNoLockHint = dataSourceInfo.UseNoLockHint;

			// Only the two multitenant types carry MultitenantApp* values; for any other type
			// these properties stay null or zero.
			if (dataSourceInfo.Type == DataSourceType.NavSqlMultitenantDrilldownOnly || dataSourceInfo.Type == DataSourceType.NavSqlMultitenantReportsAndDrilldown)
			{
				MultitenantAuthenticationType = dataSourceInfo.MultitenantAppAuthenticationType.Value;
				MultitenantCommandTimeout = dataSourceInfo.MultitenantAppCommandTimeout.Value;
				MultitenantDatabase = dataSourceInfo.MultitenantAppDatabase.Value;
				MultitenantPassword = string.Empty;
				MultitenantServer = dataSourceInfo.MultitenantAppServer.Value;
				MultitenantUserId = dataSourceInfo.MultitenantAppUserId.Value;
				MultitenantPasswordIsSet = !string.IsNullOrWhiteSpace(dataSourceInfo.MultitenantAppPassword.Value);
			}
		}

		internal override void UpdateAuthenticationInfo(DataSourceInfo dataSourceInfo)
		{
			if (dataSourceInfo == null)
			{
				throw new ArgumentNullException("dataSourceInfo");
			}

			// Cast with as, so a wrong info type yields the ArgumentException below naming both
			// types rather than an InvalidCastException.
			var sqlInfo = dataSourceInfo as NavSqlDataSourceInfo;

			if (sqlInfo == null)
			{
				throw new ArgumentException(string.Format("Expected a {0}, received a {1} instead.", typeof(NavSqlDataSourceInfo), dataSourceInfo.GetType()));
			}

			// Shared authentication values are written first, then the SQL-specific ones overwrite
			// or add to them.
			base.UpdateAuthenticationInfo(sqlInfo);

			sqlInfo.AuthenticationType.Value = AuthenticationType;
			sqlInfo.UserRoleType.Value = UserRoleType;
			sqlInfo.NavUserId.Value = NavUserId;

			// A blank or whitespace NavPassword leaves the stored password unchanged. Because the
			// constructor blanks NavPassword, saving without typing a new password keeps the old
			// one.
			if (!string.IsNullOrWhiteSpace(NavPassword))
			{
				sqlInfo.NavPassword.Value = NavPassword;
			}

			// Multitenant authentication values are written only for the multitenant types, and
			// their password follows the same rule of keeping the old value when blank.
			if (dataSourceInfo.Type == DataSourceType.NavSqlMultitenantDrilldownOnly || dataSourceInfo.Type == DataSourceType.NavSqlMultitenantReportsAndDrilldown)
			{
				sqlInfo.MultitenantAppAuthenticationType.Value = MultitenantAuthenticationType;
				sqlInfo.MultitenantAppUserId.Value = MultitenantUserId;

				if (!string.IsNullOrWhiteSpace(MultitenantPassword))
				{
					sqlInfo.MultitenantAppPassword.Value = MultitenantPassword;
				}
			}
		}

		internal override void UpdateConnectionInfo(DataSourceInfo dataSourceInfo)
		{
			if (dataSourceInfo == null)
			{
				throw new ArgumentNullException("dataSourceInfo");
			}

			var sqlInfo = dataSourceInfo as NavSqlDataSourceInfo;

			if (sqlInfo == null)
			{
				throw new ArgumentException(string.Format("Expected a {0}, received a {1} instead.", typeof(NavSqlDataSourceInfo), dataSourceInfo.GetType()));
			}

			// Unlike the other Update overrides here, this one does not call its base version; it
			// writes server, database and default company directly.
			sqlInfo.Server.Value = Server;
			sqlInfo.Database.Value = Database;
			sqlInfo.DefaultCompany.Value = DefaultCompany;

			if (dataSourceInfo.Type == DataSourceType.NavSqlMultitenantDrilldownOnly || dataSourceInfo.Type == DataSourceType.NavSqlMultitenantReportsAndDrilldown)
			{
				sqlInfo.MultitenantAppServer.Value = MultitenantServer;
				sqlInfo.MultitenantAppDatabase.Value = MultitenantDatabase;
			}
		}

		internal override void UpdateSettingsInfo(DataSourceInfo dataSourceInfo)
		{
			if (dataSourceInfo == null)
			{
				throw new ArgumentNullException("dataSourceInfo");
			}

			var sqlInfo = dataSourceInfo as NavSqlDataSourceInfo;

			if (sqlInfo == null)
			{
				throw new ArgumentException(string.Format("Expected a {0}, received a {1} instead.", typeof(NavSqlDataSourceInfo), dataSourceInfo.GetType()));
			}

			// SQL-specific settings are written before base.UpdateSettingsInfo runs at the end,
			// the reverse of the order used in UpdateAuthenticationInfo.
			sqlInfo.CommandTimeout.Value = CommandTimeout;
			sqlInfo.UseNoLockHint.Value = UseNoLockHint;

			if (dataSourceInfo.Type == DataSourceType.NavSqlMultitenantDrilldownOnly || dataSourceInfo.Type == DataSourceType.NavSqlMultitenantReportsAndDrilldown)
			{
				sqlInfo.MultitenantAppCommandTimeout.Value = MultitenantCommandTimeout;
			}

			base.UpdateSettingsInfo(sqlInfo);
		}

		/// <summary>
		/// Maps a property name to its localized caption and passes any name not listed to the
		/// base. The multitenant keys use the info's MultitenantApp* spelling, so a view model name
		/// such as MultitenantServer is not matched here and goes to the base.
		/// </summary>
		internal override string GetPropertyCaption(string propertyName, DataSourceInfo info)
		{
			if (propertyName.IsEquivalentTo("Server"))
			{
				return StringResources.ServerPropertyCaption;
			}
			if (propertyName.IsEquivalentTo("Database"))
			{
				return StringResources.DatabasePropertyCaption;
			}
			if (propertyName.IsEquivalentTo("CommandTimeout"))
			{
				return StringResources.CommandTimeoutPropertyCaption;
			}
			if (propertyName.IsEquivalentTo("MultitenantAppCommandTimeout"))
			{
				return StringResources.MultitenantAppCommandTimeoutPropertyCaption;
			}
			if (propertyName.IsEquivalentTo("MultitenantAppAuthenticationType"))
			{
				return StringResources.MultitenantAppAuthenticationTypePropertyCaption;
			}
			if (propertyName.IsEquivalentTo("MultitenantAppDatabase"))
			{
				return StringResources.MultitenantAppDatabasePropertyCaption;
			}
			if (propertyName.IsEquivalentTo("MultitenantAppDomain"))
			{
				return StringResources.MultitenantAppDomainPropertyCaption;
			}
			if (propertyName.IsEquivalentTo("MultitenantAppPassword"))
			{
				return StringResources.MultitenantAppPasswordPropertyCaption;
			}
			if (propertyName.IsEquivalentTo("MultitenantAppServer"))
			{
				return StringResources.MultitenantAppServerPropertyCaption;
			}
			if (propertyName.IsEquivalentTo("MultitenantAppUserId"))
			{
				return StringResources.MultitenantAppUserIdPropertyCaption;
			}
			if (propertyName.IsEquivalentTo("NavUserId"))
			{
				return StringResources.NavUserIdPropertyCaption;
			}
			if (propertyName.IsEquivalentTo("NavPassword"))
			{
				return StringResources.NavPasswordPropertyCaption;
			}
			// UserRoleType is shown with the Nav authentication caption, not a role caption.
			if (propertyName.IsEquivalentTo("UserRoleType"))
			{
				return StringResources.NavAuthenticationCaption;
			}
			if (propertyName.IsEquivalentTo("UseNoLockHint"))
			{
				return StringResources.AddNoLockCaption;
			}

			return base.GetPropertyCaption(propertyName, info);
		}
	}
}
