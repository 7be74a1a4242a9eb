using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Reflection;
using System.Text;
using System.Web.Services.Protocols;
using Telrirex.Data.Shared;
using Telrirex.Data.Shared.Nav;
using GartaDex;

namespace Telrirex.DynamicWebServices
{
	/// <summary>
	/// Calls the functions of NAV / Business Central codeunits that are published as SOAP web
	/// services. The client class of a codeunit is generated from its WSDL on first use and kept
	/// for its URL. <see cref="WebServiceManager"/> creates one per data source in its own
	/// AppDomain, so the generated assemblies can be unloaded.
	/// </summary>
	[Obfuscation(Exclude = true)]
	public class DynamicNavWebService : MarshalByRefObject
	{
		private readonly Dictionary<string, Type> myClientTypes = new Dictionary<string, Type>(StringComparer.OrdinalIgnoreCase);
		private Office365AuthenticationProvider myAuthenticationProvider;

		public DynamicNavWebService(string server, int port, string instance, int timeout, bool useSsl, bool useSoapEnabled, bool useOdataEnabled,
			NavWebServiceAuthenticationType authenticationType, string username, string password, string domain, string tenantId,
			string office365AzureActiveDirectoryTenantId, string office365ClientApplicationId, string office365ServerApplicationId,
			bool isLogging, string logFilePath, string dynamics365AuthenticationTenant, bool callerIsJetHub, string microsoft365AzureActiveDirectorySecret,
			string microsoft365UserAccountId, string microsoftAuthenticationReturnUri, bool preloadingDataSourceSchema)
		{
			Server = server;
			Port = port;
			Instance = instance;
			Timeout = timeout;
			UseSsl = useSsl;
			UseSoapEnabled = useSoapEnabled;
			UseOdataEnabled = useOdataEnabled;
			AuthenticationType = authenticationType;
			Username = username;
			Password = password;
			Domain = domain;
			TenantId = tenantId;
			Office365AzureActiveDirectoryTenantId = office365AzureActiveDirectoryTenantId;
			Office365ClientApplicationId = office365ClientApplicationId;
			Office365ServerApplicationId = office365ServerApplicationId;
			Dynamics365AuthenticationTenant = dynamics365AuthenticationTenant;
			CallerIsJetHub = callerIsJetHub;
			Microsoft365AzureActiveDirectorySecret = microsoft365AzureActiveDirectorySecret;
			Microsoft365UserAccountId = microsoft365UserAccountId;
			MicrosoftAuthenticationReturnUri = microsoftAuthenticationReturnUri;
			PreloadingDataSourceSchema = preloadingDataSourceSchema;
			AppDomain = AppDomain.CurrentDomain;

			// A new AppDomain has its own logger: it writes to the caller's log file.
			if (isLogging && !string.IsNullOrEmpty(logFilePath) && !JetLogger.Instance.IsLogging)
			{
				JetLogger.Instance.Init(logFilePath, true);
			}
		}

		public string Server { get; }
		public int Port { get; }
		public string Instance { get; }
		/// <summary>The timeout of a call in seconds.</summary>
		public int Timeout { get; }
		public bool UseSsl { get; }
		public bool UseSoapEnabled { get; }
		public bool UseOdataEnabled { get; }
		public NavWebServiceAuthenticationType AuthenticationType { get; }
		public string Username { get; }
		public string Password { get; }
		public string Domain { get; }
		public string TenantId { get; }
		public string Office365AzureActiveDirectoryTenantId { get; }
		public string Office365ClientApplicationId { get; }
		public string Office365ServerApplicationId { get; }
		public string Dynamics365AuthenticationTenant { get; }
		public bool CallerIsJetHub { get; }
		public string Microsoft365AzureActiveDirectorySecret { get; }
		public string Microsoft365UserAccountId { get; }
		public string MicrosoftAuthenticationReturnUri { get; }
		public bool PreloadingDataSourceSchema { get; }

		/// <summary>
		/// The AppDomain the service lives in.
		/// </summary>
		public AppDomain AppDomain { get; }

		private WindowsUserImpersonator Impersonator { get; set; } = new WindowsUserImpersonator();

		private bool UsesOAuth => AuthenticationType == NavWebServiceAuthenticationType.Office365 || AuthenticationType == NavWebServiceAuthenticationType.Dynamics365;

		/// <summary>
		/// Sets the Windows user that the calls run as.
		/// </summary>
		public void Open(bool shouldImpersonate, string impersonationDomain, string impersonationUsername, string impersonationPassword)
		{
			Impersonator.Dispose();
			Impersonator = shouldImpersonate
				? new WindowsUserImpersonator(impersonationDomain, impersonationUsername, impersonationPassword)
				: new WindowsUserImpersonator();
		}

		/// <summary>
		/// Calls a function of a codeunit for a company and returns its result. The parameters are
		/// converted to the types of the function's parameters.
		/// </summary>
		public object QueryValue(string company, string codeunit, string function, ValueCollection parameters)
		{
			string url = NavWebServiceUrlBuilder.BuildCodeunitUrl(Server, Port, Instance, company, codeunit, UseSsl, TenantId);
			if (!myClientTypes.TryGetValue(url, out Type clientType))
			{
				Assembly assembly = DynamicWebAssemblyBuilder.BuildAssemblyFromWSDL(url, Timeout, AuthorizeHttpRequest, AuthenticationType, Impersonator);
				clientType = assembly.GetTypes().First(t => typeof(SoapHttpClientProtocol).IsAssignableFrom(t));
				myClientTypes[url] = clientType;
			}

			MethodInfo method = clientType.GetMethod(function, BindingFlags.Public | BindingFlags.Instance | BindingFlags.IgnoreCase)
				?? throw new NavWebServiceInvocationException(string.Format("The codeunit {0} has no function {1}.", codeunit, function));
			ParameterInfo[] methodParameters = method.GetParameters();
			object[] arguments = new object[methodParameters.Length];
			for (int i = 0; i < arguments.Length; i++)
			{
				Type type = methodParameters[i].ParameterType.IsByRef ? methodParameters[i].ParameterType.GetElementType() : methodParameters[i].ParameterType;
				object value = parameters != null && i < parameters.Count ? parameters[i] : null;
				arguments[i] = value == null || value is string s && s.Length == 0 && type != typeof(string)
					? (type.IsValueType ? Activator.CreateInstance(type) : null)
					: Convert.ChangeType(value, type, CultureInfo.InvariantCulture);
			}

			using (var client = (SoapHttpClientProtocol)Activator.CreateInstance(clientType))
			using (Impersonator.Impersonate())
			{
				client.Url = url;
				client.Timeout = Timeout > 0 ? Timeout * 1000 : System.Threading.Timeout.Infinite;
				if (UsesOAuth)
				{
					((IOffice365Authorization)client).AuthorizeHttpRequest = AuthorizeHttpRequest;
				}
				else
				{
					client.Credentials = GetCredentials();
				}

				try
				{
					return method.Invoke(client, arguments);
				}
				catch (TargetInvocationException e)
				{
					JetLogger.Instance.Log(e.InnerException);
					throw new NavWebServiceInvocationException(e.InnerException.Message, e.InnerException);
				}
			}
		}

		// Windows uses the given account, or the current (impersonated) user without one; the
		// user name kinds log on with the user name and password.
		private ICredentials GetCredentials()
		{
			if (AuthenticationType == NavWebServiceAuthenticationType.Windows && string.IsNullOrEmpty(Username))
			{
				return CredentialCache.DefaultCredentials;
			}
			return new NetworkCredential(Username, Password, Domain);
		}

		// Adds the authorization header: a bearer token for Office 365 / Dynamics 365, basic
		// credentials for the user name kinds. Windows authentication is negotiated by the handler.
		private void AuthorizeHttpRequest(HttpRequestMessage request)
		{
			if (UsesOAuth)
			{
				myAuthenticationProvider = myAuthenticationProvider ?? new Office365AuthenticationProvider(
					() => AuthenticationType, () => Username, () => Password, () => Office365AzureActiveDirectoryTenantId,
					() => Office365ServerApplicationId, () => Office365ClientApplicationId, () => Dynamics365AuthenticationTenant, false,
					CallerIsJetHub ? Caller.Server : Caller.Excel, () => Microsoft365AzureActiveDirectorySecret, () => Microsoft365UserAccountId,
					() => MicrosoftAuthenticationReturnUri, PreloadingDataSourceSchema);
				request.Headers.Authorization = new AuthenticationHeaderValue("Bearer", myAuthenticationProvider.GetAccessToken());
			}
			else if (AuthenticationType != NavWebServiceAuthenticationType.Windows)
			{
				string credentials = Convert.ToBase64String(Encoding.UTF8.GetBytes(Username + ":" + Password));
				request.Headers.Authorization = new AuthenticationHeaderValue("Basic", credentials);
			}
		}

		/// <summary>
		/// Keeps the service alive for as long as its AppDomain lives.
		/// </summary>
		public override object InitializeLifetimeService()
		{
			return null;
		}
	}
}
