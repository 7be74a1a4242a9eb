/*
 * Carries the settings of a Nav data source reached through web services between the stored
 * NavWebServiceDataSourceInfo and the editing form. The internal constructor copies stored values
 * in and, for the NavOdata type, switches SSL on for both web service and drilldown.
 * UpdateDataSource writes the edited form back by running the authentication, display, drilldown,
 * web service and settings steps in turn. Each of these overridden steps checks the info type and
 * calls into NavDataSourceViewModel for shared fields. The dropdown lists and the password caption
 * are derived from Type and AuthenticationType, so those must be set before they are read.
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
	public class NavWebServiceDataSourceViewModel : NavDataSourceViewModel
	{
		/// <summary>
		/// Cache for AuthenticationTypes. It is filled on first read from the Type in effect at
		/// that moment and never rebuilt, so a later change to Type leaves the list as it was.
		/// </summary>
		private List<DropdownItemViewModel> myAuthenticationTypes;

		private List<DropdownItemViewModel> myNavKeyAlgorithms;

		public NavWebServiceAuthenticationType AuthenticationType { get; set; }
		public string Office365AzureActiveDirectoryTenantId { get; set; }
		public string Office365ClientApplicationId { get; set; }
		public string Office365ClientApplicationUri { get; set; }
		public string Office365ServerApplicationUri { get; set; }
		public string WebServiceCodeunit { get; set; }
		public string TenantId { get; set; }
		/// <summary>
		/// Read from and written back to the info's PageSizeV2 member.
		/// </summary>
		public double PageSize { get; set; }
		public int MaxMessageSize { get; set; }
		public NavKeyAlgorithm KeyAlgorithm { get; set; }

		public List<DropdownItemViewModel> AuthenticationTypes
		{
			get
			{
				if (myAuthenticationTypes == null)
				{
					myAuthenticationTypes = new List<DropdownItemViewModel>();

					// NavOdata offers only user name authentication; every other type gets the
					// five choices below. Each value is the enum's integer in decimal form and
					// each text its translated name.
					if (Type == DataSourceType.NavOdata)
					{
						myAuthenticationTypes.Add(new DropdownItemViewModel(((Int32) NavWebServiceAuthenticationType.UserName).ToString("D"), NavWebServiceAuthenticationType.UserName.GetTranslatedValue(false)));
					}
					else
					{
						myAuthenticationTypes.Add(new DropdownItemViewModel(((Int32) NavWebServiceAuthenticationType.NavUserPassword).ToString("D"), NavWebServiceAuthenticationType.NavUserPassword.GetTranslatedValue(false)));
						myAuthenticationTypes.Add(new DropdownItemViewModel(((Int32) NavWebServiceAuthenticationType.Windows).ToString("D"), NavWebServiceAuthenticationType.Windows.GetTranslatedValue(false)));
						myAuthenticationTypes.Add(new DropdownItemViewModel(((Int32) NavWebServiceAuthenticationType.Office365).ToString("D"), NavWebServiceAuthenticationType.Office365.GetTranslatedValue(false)));
						myAuthenticationTypes.Add(new DropdownItemViewModel(((Int32) NavWebServiceAuthenticationType.AccessControlService).ToString("D"), NavWebServiceAuthenticationType.AccessControlService.GetTranslatedValue(false)));
						myAuthenticationTypes.Add(new DropdownItemViewModel(((Int32) NavWebServiceAuthenticationType.Dynamics365).ToString("D"), NavWebServiceAuthenticationType.Dynamics365.GetTranslatedValue(false)));
					}
				}

				return myAuthenticationTypes;
			}
		}

		/// <summary>
		/// Built on first read and then kept in myNavKeyAlgorithms through the ?? assignment,
		/// offering the two key algorithms.
		/// </summary>
		public IEnumerable<DropdownItemViewModel> NavKeyAlgorithmItems => myNavKeyAlgorithms ?? (myNavKeyAlgorithms = new List<DropdownItemViewModel>
		{
			new DropdownItemViewModel(((Int32) NavKeyAlgorithm.RSA).ToString("D"), NavKeyAlgorithm.RSA.GetTranslatedValue(false)),
			new DropdownItemViewModel(((Int32) NavKeyAlgorithm.ECDSA).ToString("D"), NavKeyAlgorithm.ECDSA.GetTranslatedValue(false))
		});

		/// <summary>
		/// The password field caption follows the current AuthenticationType: AccessControlService
		/// gets the access key caption and every other type the plain password caption.
		/// </summary>
		public string PasswordPropertyCaption
		{
			get
			{
				if (AuthenticationType == NavWebServiceAuthenticationType.AccessControlService)
				{
					return StringResources.WebServiceAccessKeyPropertyCaption;
				}

				return StringResources.PasswordPropertyCaption;
			}
		}

		/// <summary>
		/// Leaves every value at its default, as MVC model binding needs when creating the model
		/// from posted values.
		/// </summary>
		public NavWebServiceDataSourceViewModel() { }

		internal NavWebServiceDataSourceViewModel(NavWebServiceDataSourceInfo dataSourceInfo, IEnumerable<IdentityViewModel> users) : base(dataSourceInfo, users)
		{
			if (dataSourceInfo == null)
			{
				throw new ArgumentNullException("dataSourceInfo");
			}

			AuthenticationType = dataSourceInfo.AuthenticationType.Value;
			Office365AzureActiveDirectoryTenantId = dataSourceInfo.Office365AzureActiveDirectoryTenantId;
			Office365ClientApplicationId = dataSourceInfo.Office365ClientApplicationId;
			Office365ClientApplicationUri = dataSourceInfo.Office365ClientApplicationUri;
			Office365ServerApplicationUri = dataSourceInfo.Office365ServerApplicationIdUri;
			TenantId = dataSourceInfo.TenantId;
			WebServiceCodeunit = dataSourceInfo.WebServiceCodeunit;
			KeyAlgorithm = (NavKeyAlgorithm) dataSourceInfo.KeyAlgorithm;
			MaxMessageSize = dataSourceInfo.MaxMessageSize;
			PageSize = dataSourceInfo.PageSizeV2;

			// Type was set by the base constructor; for NavOdata both SSL flags are set true here,
			// after the base constructor has run.
			if (Type == DataSourceType.NavOdata)
			{
				WebServiceUsesSsl = true;
				DrilldownUsesSsl = true;
			}
		}

		internal override void UpdateAuthenticationInfo(DataSourceInfo dataSourceInfo)
		{
			if (dataSourceInfo == null)
			{
				throw new ArgumentNullException("dataSourceInfo");
			}

			// Cast with as, so a wrong info type gives the ArgumentException below naming both
			// types.
			var webServiceInfo = dataSourceInfo as NavWebServiceDataSourceInfo;

			if (webServiceInfo == null)
			{
				throw new ArgumentException(string.Format("Expected a {0}, received a {1} instead.", typeof(NavWebServiceDataSourceInfo), dataSourceInfo.GetType()));
			}

			// Shared authentication values are written first, then the web-service-specific ones.
			base.UpdateAuthenticationInfo(webServiceInfo);

			// All Office365 values are written unconditionally, including null or empty ones,
			// whichever AuthenticationType is chosen.
			webServiceInfo.AuthenticationType.Value = AuthenticationType;
			webServiceInfo.Office365AzureActiveDirectoryTenantId.Value = Office365AzureActiveDirectoryTenantId;
			webServiceInfo.Office365ClientApplicationId.Value = Office365ClientApplicationId;
			webServiceInfo.Office365ClientApplicationUri.Value = Office365ClientApplicationUri;
			webServiceInfo.Office365ServerApplicationIdUri.Value = Office365ServerApplicationUri;
		}

		internal override void UpdateWebServiceInfo(DataSourceInfo dataSourceInfo)
		{
			if (dataSourceInfo == null)
			{
				throw new ArgumentNullException("dataSourceInfo");
			}

			var webServiceInfo = dataSourceInfo as NavWebServiceDataSourceInfo;

			if (webServiceInfo == null)
			{
				throw new ArgumentException(string.Format("Expected a {0}, received a {1} instead.", typeof(NavWebServiceDataSourceInfo), dataSourceInfo.GetType()));
			}

			// Base web service values are written before tenant, default company and codeunit.
			base.UpdateWebServiceInfo(webServiceInfo);

			webServiceInfo.TenantId.Value = TenantId;
			webServiceInfo.DefaultCompany.Value = DefaultCompany;
			webServiceInfo.WebServiceCodeunit.Value = WebServiceCodeunit;
		}

		internal override void UpdateSettingsInfo(DataSourceInfo dataSourceInfo)
		{
			if (dataSourceInfo == null)
			{
				throw new ArgumentNullException("dataSourceInfo");
			}

			var webServiceInfo = dataSourceInfo as NavWebServiceDataSourceInfo;

			if (webServiceInfo == null)
			{
				throw new ArgumentException(string.Format("Expected a {0}, received a {1} instead.", typeof(NavWebServiceDataSourceInfo), dataSourceInfo.GetType()));
			}

			// WebServiceTimeout is written here along with the type-specific settings, before
			// base.UpdateSettingsInfo runs last.
			webServiceInfo.KeyAlgorithm.Value = KeyAlgorithm;
			webServiceInfo.WebServiceTimeout.Value = WebServiceTimeout;
			webServiceInfo.PageSizeV2.Value = PageSize;
			webServiceInfo.MaxMessageSize.Value = MaxMessageSize;

			base.UpdateSettingsInfo(webServiceInfo);
		}

		/// <summary>
		/// Writes every group of edited values into the info. The type is checked once up front, so
		/// a wrong info fails before any step writes anything, and each overridden step checks it
		/// again. The steps run in this fixed order, with the display and drilldown steps in the
		/// middle.
		/// </summary>
		internal override void UpdateDataSource(DataSourceInfo dataSourceInfo)
		{
			if (dataSourceInfo == null)
			{
				throw new ArgumentNullException("dataSourceInfo");
			}

			if (!(dataSourceInfo is NavWebServiceDataSourceInfo))
			{
				throw new ArgumentException(string.Format("Expected a {0}, received a {1} instead.", typeof(NavWebServiceDataSourceInfo), dataSourceInfo.GetType()));
			}

			UpdateAuthenticationInfo(dataSourceInfo);
			UpdateDisplayInfo(dataSourceInfo);
			UpdateDrilldownInfo(dataSourceInfo);
			UpdateWebServiceInfo(dataSourceInfo);
			UpdateSettingsInfo(dataSourceInfo);
		}

		/// <summary>
		/// Same mapping pattern as the SQL model. "Password" goes through PasswordPropertyCaption,
		/// so its caption depends on the current AuthenticationType; for example,
		/// AccessControlService yields the access key caption. The key
		/// Office365ServerApplicationIdUri matches the info's member name, not this class's
		/// Office365ServerApplicationUri property.
		/// </summary>
		internal override string GetPropertyCaption(string propertyName, DataSourceInfo info)
		{
			if (propertyName.IsEquivalentTo("WebServiceCodeunit"))
			{
				return StringResources.WebServiceCodeunitPropertyCaption;
			}
			if (propertyName.IsEquivalentTo("PageSize"))
			{
				return StringResources.PageSizePropertyCaption;
			}
			if (propertyName.IsEquivalentTo("MaxMessageSize"))
			{
				return StringResources.MaxMessageSizePropertyCaption;
			}
			if (propertyName.IsEquivalentTo("Password"))
			{
				return PasswordPropertyCaption;
			}
			if (propertyName.IsEquivalentTo("Office365AzureActiveDirectoryTenantId"))
			{
				return StringResources.AzureActiveDirectoryTenantIdPropertyCaption;
			}
			if (propertyName.IsEquivalentTo("Office365ClientApplicationId"))
			{
				return StringResources.ClientApplicationIdPropertyCaption;
			}
			if (propertyName.IsEquivalentTo("Office365ClientApplicationUri"))
			{
				return StringResources.ClientApplicationUriPropertyCaption;
			}
			if (propertyName.IsEquivalentTo("Office365ServerApplicationIdUri"))
			{
				return StringResources.ServerApplicationIdUriPropertyCaption;
			}
			if (propertyName.IsEquivalentTo("TenantId"))
			{
				return StringResources.WebServiceTenantIdPropertyCaption;
			}

			return base.GetPropertyCaption(propertyName, info);
		}
	}
}
