/*
 * Stores the chosen service authentication type in the engine variable named by
 * AuthenticationTypeKey and reads it back on every get, so the engine variable, not a field, holds
 * the value. The constructor seeds the variable with WindowsOnly and uses the related operation to
 * decide whether directory installation is offered.
 */
using Telrirex.Setup.BootstrapperLibrary.Resources;
using GartaDex;
using Microsoft.Tools.WindowsInstallerXml.Bootstrapper;
using static Microsoft.Tools.WindowsInstallerXml.Bootstrapper.Engine;
using System;
using System.Reflection;

namespace Telrirex.Setup.BootstrapperLibrary.ViewModels
{
	[Obfuscation(Exclude = true)]
	class AuthTypeConfigurationViewModel : ConfigurationPageViewModelBase
	{
		public const string AuthenticationTypeKey = "AuthenticationType";
		public ServiceAuthenticationType AuthenticationType
		{
			get
			{
				// A missing variable and a string that does not parse to the enum both fall back
				// to WindowsOnly.
				if (this.TryReadVariable<string>(AuthenticationTypeKey, out var value))
				{
					if (Enum.TryParse<ServiceAuthenticationType>(value, out var type))
						return type;
				}
				return ServiceAuthenticationType.WindowsOnly;
			}
			set
			{
				var newValue = value.ToString();
				if (!this.TryReadVariable<string>(AuthenticationTypeKey, out var oldValue) || !oldValue.IsEquivalentTo(newValue))
				{
					WriteVariable(AuthenticationTypeKey, newValue);
					OnPropertyChanged(AuthenticationTypeKey);
				}
				// This runs even when the value was unchanged, so choosing Office365 always clears
				// UseSingleSignOn.
				if (value == ServiceAuthenticationType.Office365)
					UseSingleSignOn = false;
			}
		}
		public bool Office365OrSsoSelected => AuthenticationType == ServiceAuthenticationType.Office365 || UseSingleSignOn;
		public bool UseSingleSignOn { get; set; }
		public override bool IsNextEnabled => true;
		public bool AllowAADInstallation { get; }
		public string AADMessage { get; }
		public override int PageOrder => 0;

		public AuthTypeConfigurationViewModel(string title, Variables<string> engineVariables, RelatedOperation relatedOperation) : base(title, engineVariables)
		{
			WriteVariable(AuthenticationTypeKey, ServiceAuthenticationType.WindowsOnly.ToString());
			IsRequiredFieldsTagVisible = false;
			// Only a major upgrade turns this off; AADMessage then takes the matching caption
			// below.
			AllowAADInstallation = !(relatedOperation == RelatedOperation.MajorUpgrade);
			if (AllowAADInstallation)
				AADMessage = BootstrapperResources.AzureActiveDirectoryAuthTypeCaptionV2;
			else
				AADMessage = BootstrapperResources.AzureActiveDirectoryNotAllowedMessage;
		}
	}
}
