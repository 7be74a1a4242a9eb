/*
 * Lets a user edit a cube data source. The constructor copies server, database, credentials,
 * authentication mode, and lookup and drilldown settings out of a CubeDataSourceInfo. Separate
 * Update* overrides write authentication, connection, drilldown and settings values back through
 * each setting's Value, after rejecting any other info type. GetPropertyCaption supplies captions
 * for the cube-specific names and defers everything else to the base view model.
 */
using System;
using System.Collections.Generic;
using Telrirex.Data.Shared;
using Telrirex.Data.Shared.Cubes;
using GartaDex;
using GartaDex.Resources;
using PririNor.Web.Areas.Accounts.Models;
using PririNor.Web.Helpers;

namespace PririNor.Web.Areas.DataSources.Models.Cubes
{
	[System.Reflection.Obfuscation(Exclude = true)]
	public class CubeDataSourceViewModel : DataSourceViewModel
	{
		/// <summary>
		/// Cache for AuthenticationTypes, built on first read and reused for the life of this
		/// instance.
		/// </summary>
		private List<DropdownItemViewModel> myAuthenticationTypes;

		public CubeAuthenticationType AuthenticationType { get; set; }
		public string Domain { get; set; }
		public bool LookupSelectsValueKeys { get; set; }
		public int PivotTableDrilldownLimit { get; set; }

		/// <summary>
		/// Offers two choices, WindowsOtherUser first and then WindowsCurrentUser. Each item's
		/// value is the enum member's numeric value as text, via ToString("D"), and its label is
		/// the translated enum name.
		/// </summary>
		public List<DropdownItemViewModel> AuthenticationTypes
		{
			get
			{
				if (myAuthenticationTypes == null)
				{
					myAuthenticationTypes = new List<DropdownItemViewModel>();
					myAuthenticationTypes.Add(new DropdownItemViewModel(CubeAuthenticationType.WindowsOtherUser.ToString("D"), EnumExtensions.GetTranslatedValue(CubeAuthenticationType.WindowsOtherUser, false), null, false));
					myAuthenticationTypes.Add(new DropdownItemViewModel(CubeAuthenticationType.WindowsCurrentUser.ToString("D"), EnumExtensions.GetTranslatedValue(CubeAuthenticationType.WindowsCurrentUser, false), null, false));
				}
				return myAuthenticationTypes;
			}
		}

		public CubeDataSourceViewModel()
		{
		}

		/// <summary>
		/// Exposes only whether a password is stored, never the password itself. IsNullOrEmpty is
		/// used here, so a stored password made only of spaces counts as set, unlike in the
		/// remote-service ADO models.
		/// </summary>
		internal CubeDataSourceViewModel(CubeDataSourceInfo dataSourceInfo, IEnumerable<IdentityViewModel> users)
			: base(dataSourceInfo, users)
		{
			if (dataSourceInfo == null)
			{
				throw new ArgumentNullException("dataSourceInfo");
			}

			UserId = dataSourceInfo.UserId;
			PasswordIsSet = !String.IsNullOrEmpty(dataSourceInfo.Password);
			Server = dataSourceInfo.Server;
			Database = dataSourceInfo.Database;

			Domain = dataSourceInfo.Domain;
			AuthenticationType = dataSourceInfo.AuthenticationType;
			BlankFilterMatchesNull = ((DataSourceInfo)dataSourceInfo).BlankFilterMatchesNull;
			LookupSelectsValueKeys = dataSourceInfo.LookupSelectsValueKeys;
			PivotTableDrilldownLimit = dataSourceInfo.PivotTableDrilldownLimit;
		}

		/// <summary>
		/// Writes the authentication mode, user and domain every time, but writes the password only
		/// when a non-blank one was entered. An empty field therefore keeps the stored password.
		/// </summary>
		internal override void UpdateAuthenticationInfo(DataSourceInfo dataSourceInfo)
		{
			if (dataSourceInfo == null)
			{
				throw new ArgumentNullException("dataSourceInfo");
			}

			if (!(dataSourceInfo is CubeDataSourceInfo))
			{
				throw new ArgumentException(string.Format("Expected a {0}, received a {1} instead.", typeof(CubeDataSourceInfo), dataSourceInfo.GetType()));
			}

			var info = (CubeDataSourceInfo)dataSourceInfo;

			info.AuthenticationType.Value = AuthenticationType;
			info.UserId.Value = UserId;
			if (!String.IsNullOrWhiteSpace(Password))
			{
				info.Password.Value = Password;
			}
			info.Domain.Value = Domain;
		}

		internal override void UpdateConnectionInfo(DataSourceInfo dataSourceInfo)
		{
			if (dataSourceInfo == null)
			{
				throw new ArgumentNullException("dataSourceInfo");
			}

			CubeDataSourceInfo info = dataSourceInfo as CubeDataSourceInfo;

			if (!(dataSourceInfo is CubeDataSourceInfo))
			{
				throw new ArgumentException(string.Format("Expected a {0}, received a {1} instead.", typeof(CubeDataSourceInfo), dataSourceInfo.GetType()));
			}

			info.Server.Value = Server;
			info.Database.Value = Database;
		}

		/// <summary>
		/// Only the pivot-table drilldown limit is written in this step; BlankFilterMatchesNull and
		/// LookupSelectsValueKeys are written by UpdateSettingsInfo instead.
		/// </summary>
		internal override void UpdateDrilldownInfo(DataSourceInfo dataSourceInfo)
		{
			if (dataSourceInfo == null)
			{
				throw new ArgumentNullException("dataSourceInfo");
			}

			CubeDataSourceInfo info = dataSourceInfo as CubeDataSourceInfo;

			if (!(dataSourceInfo is CubeDataSourceInfo))
			{
				throw new ArgumentException(string.Format("Expected a {0}, received a {1} instead.", typeof(CubeDataSourceInfo), dataSourceInfo.GetType()));
			}

			info.PivotTableDrilldownLimit.Value = PivotTableDrilldownLimit;
		}

		/// <summary>
		/// Cube settings are written before base.UpdateSettingsInfo, so a base write to the same
		/// setting would replace them.
		/// </summary>
		internal override void UpdateSettingsInfo(DataSourceInfo dataSourceInfo)
		{
			if (dataSourceInfo == null)
			{
				throw new ArgumentNullException("dataSourceInfo");
			}

			CubeDataSourceInfo info = dataSourceInfo as CubeDataSourceInfo;

			if (!(dataSourceInfo is CubeDataSourceInfo))
			{
				throw new ArgumentException(string.Format("Expected a {0}, received a {1} instead.", typeof(CubeDataSourceInfo), dataSourceInfo.GetType()));
			}

			((DataSourceInfo)info).BlankFilterMatchesNull.Value = BlankFilterMatchesNull;
			info.LookupSelectsValueKeys.Value = LookupSelectsValueKeys;

			base.UpdateSettingsInfo(info);
		}

		/// <summary>
		/// The first matching name wins, and every other name goes to the base view model's
		/// captions.
		/// </summary>
		internal override string GetPropertyCaption(string propertyName, DataSourceInfo info)
		{
			if (propertyName.IsEquivalentTo("AuthenticationType"))
			{
				return StringResources.AuthenticationTypePropertyCaption;
			}

			if (propertyName.IsEquivalentTo("UserId"))
			{
				return StringResources.UserIdPropertyCaption;
			}

			if (propertyName.IsEquivalentTo("Password"))
			{
				return StringResources.PasswordPropertyCaption;
			}

			if (propertyName.IsEquivalentTo("Domain"))
			{
				return StringResources.DomainPropertyCaption;
			}

			if (propertyName.IsEquivalentTo("Server"))
			{
				return StringResources.ServerPropertyCaption;
			}

			if (propertyName.IsEquivalentTo("Database"))
			{
				return StringResources.DatabasePropertyCaption;
			}

			if (propertyName.IsEquivalentTo("LookupSelectsValueKeys"))
			{
				return StringResources.LookupSelectsValueKeysPropertyCaption;
			}

			if (propertyName.IsEquivalentTo("PivotTableDrilldownLimit"))
			{
				return StringResources.PivotTableDrilldownLimitPropertyCaption;
			}

			return base.GetPropertyCaption(propertyName, info);
		}
	}
}
