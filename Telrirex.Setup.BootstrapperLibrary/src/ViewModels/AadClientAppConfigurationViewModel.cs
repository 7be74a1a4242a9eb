/*
 * Collects the tenant ID, client application ID and client secret on a configuration page, and
 * each setter writes the accepted value straight into a bootstrapper engine variable. Each setter
 * also raises a change for IsNextEnabled, which stays false until both IDs parse as GUIDs and the
 * secret is not blank. The IDataErrorInfo indexer checks the same rules field by field but stays
 * silent on a field's first failing query, so an untouched empty form shows no errors.
 */
using Telrirex.Setup.BootstrapperLibrary.Resources;
using GartaDex;
using static Microsoft.Tools.WindowsInstallerXml.Bootstrapper.Engine;
using System;
using System.ComponentModel;
using System.Reflection;

namespace Telrirex.Setup.BootstrapperLibrary.ViewModels
{
	[Obfuscation(Exclude = true)]
	class AadClientAppConfigurationViewModel : ConfigurationPageViewModelBase, IDataErrorInfo
	{
		private const string GoUrl = "http://go.vendor.example/aadclientsetup";
		private string myTenantId;
		private string myClientApplicationId;
		private string myClientApplicationSecret;

		public string TenantId
		{
			get
			{
				return myTenantId;
			}
			set
			{
				// An unchanged value is ignored, so re-sending the same text raises no
				// notification and causes no engine write.
				if (myTenantId != value)
				{
					myTenantId = value;
					OnPropertyChanged("TenantId");
					OnPropertyChanged("IsNextEnabled");
					WriteVariable("AadTenantId", value);
				}
			}
		}
		public string ClientApplicationId
		{
			get
			{
				return myClientApplicationId;
			}
			set
			{
				if (myClientApplicationId != value)
				{
					myClientApplicationId = value;
					OnPropertyChanged("ClientApplicationId");
					OnPropertyChanged("IsNextEnabled");
					WriteVariable("AadClientAppId", value);

				}
			}
		}
		public string ClientApplicationSecret
		{
			get
			{
				return myClientApplicationSecret;
			}
			set
			{
				if (myClientApplicationSecret != value)
				{
					myClientApplicationSecret = value;
					OnPropertyChanged("ClientApplicationSecret");
					OnPropertyChanged("IsNextEnabled");
					// The engine variable gets the result of
					// ProtectedDataHelper.LocalMachineProtect rather than the raw secret, while
					// the field keeps the plain text for validation.
					WriteVariable("AadClientAppSecret", ProtectedDataHelper.LocalMachineProtect(value));
				}
			}
		}
		/// <summary>
		/// For example, a tenant ID of "abc" fails Guid.TryParse, so Next stays disabled whatever
		/// the other two fields hold.
		/// </summary>
		public override bool IsNextEnabled => Guid.TryParse(TenantId, out var _)
			&& Guid.TryParse(ClientApplicationId, out var _)
			&& !string.IsNullOrWhiteSpace(ClientApplicationSecret);
		public override int PageOrder => 5;
		/// <summary>
		/// These flags start false and are set only when a field is first found invalid; nothing in
		/// this class clears them again.
		/// </summary>
		private bool HasTenantIdValidated { get; set; }
		private bool HasClientApplicationIdValidated { get; set; }
		private bool HasClientApplicationSecretValidated { get; set; }

		public AadClientAppConfigurationViewModel(Variables<string> engineVariables) : base(string.Empty, BootstrapperResources.AadClientApplicationConfigurationPageCaptionV2, BootstrapperResources.AadClientApplicationSetupLinkCaption, GoUrl, engineVariables)
		{
			IsRequiredFieldsTagVisible = true;
		}

		#region IDataErrorInfo
		public string Error { get; private set; }
		public string this[string propertyName]
		{
			get
			{
				// Trace for an empty TenantId: the first query sets HasTenantIdValidated and falls
				// through to null, and each later query returns InvalidGiudMessage until the value
				// parses.
				if (propertyName == "TenantId" && !Guid.TryParse(TenantId, out var _))
				{
					if (HasTenantIdValidated)
						return BootstrapperResources.InvalidGiudMessage;
					else
						HasTenantIdValidated = true;
				}
				else if (propertyName == "ClientApplicationId" && !Guid.TryParse(ClientApplicationId, out var _))
				{
					if (HasClientApplicationIdValidated)
						return BootstrapperResources.InvalidGiudMessage;
					else
						HasClientApplicationIdValidated = true;
				}
				else if (propertyName == "ClientApplicationSecret" && string.IsNullOrWhiteSpace(ClientApplicationSecret))
				{
					if (HasClientApplicationSecretValidated)
						return BootstrapperResources.ValueRequiredMessage;
					else
						HasClientApplicationSecretValidated = true;
				}
				return null;
			}
		}
		#endregion
	}
}
