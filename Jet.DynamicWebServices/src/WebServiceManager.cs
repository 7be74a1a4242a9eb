/*
 * Caches one DynamicNavWebService per data source id, each created inside its own freshly built
 * AppDomain. GetWebService reuses a cached service only while every connection setting still
 * matches. Otherwise it unloads the old domain and builds a new one through CreateAppDomain and
 * CreateServiceInAppDomain. The cache is per thread, so services are never shared across threads.
 * Reset unloads every cached domain.
 */
using System;
using System.IO;
using System.Reflection;
using Telrirex.Data.Shared.Nav;
using GartaDex;

namespace Telrirex.DynamicWebServices
{
	internal class WebServiceManager
	{
		/// <summary>
		/// File name of the assembly loaded into each new AppDomain. It is resolved against that
		/// domain's base directory.
		/// </summary>
		private const string WebServicesAssemblyName = "Jet.DynamicWebServices.dll";

		private const string DynamicNavWebServiceClassName = "Telrirex.DynamicWebServices.DynamicNavWebService";
		private const string OrchestratedDynamicNavWebService = "Jet.DynamicWebServices.OrchestratedDynamicNavWebService";

		/// <summary>
		/// ThreadStatic gives each thread its own manager and its own cache, created lazily on the
		/// first Instance access from that thread.
		/// </summary>
		[ThreadStatic]
		private static WebServiceManager myInstance;

		public static WebServiceManager Instance
		{
			get { return myInstance ?? (myInstance = new WebServiceManager()); }
		}

		private LargeDictionary<string, DynamicNavWebService> WebServices { get; set; }

		private WebServiceManager()
		{
			WebServices = new LargeDictionary<string, DynamicNavWebService>();
		}

		public DynamicNavWebService GetWebService(string id, string server, int port, string instance, int timeout, bool useSsl, bool useSoapEnabled, bool useOdataEnabled,
			NavWebServiceAuthenticationType authenticationType, GartaDex.DataSourceType dataSourceType, string username = "", string password = "", string domain = "", string tenantId = "", string office365AzureActiveDirectoryTenantId = "", string office365ClientApplicationId = "", string office365ServerApplicationId = "", string dynamics365AuthenticationTenant = "",
			bool callerIsJetHub = false, string microsoft365AzureActiveDirectorySecret = "", string microsoft365UserAccountId = "", string microsoftAuthenticationReturnUri = "", bool preloadingDataSourceSchema = false)
		{
			// A cached entry is discarded when any setting differs: server, port, instance,
			// timeout, flags, authentication or any credential string. Its AppDomain is unloaded,
			// and TryAdd below then sees no entry for the id.
			if (WebServices.ContainsKey(id))
			{
				var ws = WebServices[id];

				// Recreate Webservice if specified connection info changed
				if (!ws.Server.IsEquivalentTo(server) || port != ws.Port || !ws.Instance.IsEquivalentTo(instance) || ws.Timeout != timeout
				    || useSsl != ws.UseSsl || useSoapEnabled != ws.UseSoapEnabled || useOdataEnabled != ws.UseOdataEnabled || ws.AuthenticationType != authenticationType || ws.Username != username || ws.Password != password || ws.Domain != domain || ws.TenantId != tenantId || ws.Office365AzureActiveDirectoryTenantId != office365AzureActiveDirectoryTenantId || ws.Office365ClientApplicationId != office365ClientApplicationId || ws.Office365ServerApplicationId != office365ServerApplicationId || ws.Dynamics365AuthenticationTenant != dynamics365AuthenticationTenant || ws.CallerIsJetHub != callerIsJetHub || ws.Microsoft365AzureActiveDirectorySecret != microsoft365AzureActiveDirectorySecret || ws.Microsoft365UserAccountId != microsoft365UserAccountId || ws.MicrosoftAuthenticationReturnUri != microsoftAuthenticationReturnUri || ws.PreloadingDataSourceSchema != preloadingDataSourceSchema)
				{		
					WebServices.Remove(id);
					AppDomain.Unload(ws.AppDomain);
				}
			}

			// TryAdd receives a lambda rather than a built service, so the AppDomain and service
			// are only constructed when TryAdd invokes it.
			return WebServices.TryAdd(id,
				() =>
				{
					var appDomain = this.CreateAppDomain();
					return this.CreateServiceInAppDomain(appDomain, server, port, instance, timeout, useSsl, useSoapEnabled, useOdataEnabled, authenticationType, dataSourceType, username, password, domain, tenantId, office365AzureActiveDirectoryTenantId, office365ClientApplicationId, office365ServerApplicationId, dynamics365AuthenticationTenant, callerIsJetHub, microsoft365AzureActiveDirectorySecret, microsoft365UserAccountId, microsoftAuthenticationReturnUri, preloadingDataSourceSchema);
				}, null);
		}

		/// <summary>
		/// Maps data source info to the long overload. Web-service info is switched on its
		/// authentication type, which must have a value because .Value is read. Windows passes the
		/// domain. UserName and NavUserPassword pass an empty domain. Cloud types pass application
		/// ids instead of a user and password, and Dynamics365 also passes its authentication
		/// tenant.
		/// </summary>
		public DynamicNavWebService GetWebService(NavDataSourceInfoBase info, bool callerIsJetHub = false)
		{
			var webServiceInfo = info as NavWebServiceDataSourceInfo;

			if (webServiceInfo != null)
			{
				switch (webServiceInfo.AuthenticationType.Value)
				{
					case NavWebServiceAuthenticationType.Windows:
						return this.GetWebService(webServiceInfo.Name, webServiceInfo.WebServiceServer, webServiceInfo.WebServicePort, webServiceInfo.WebServiceInstance, webServiceInfo.WebServiceTimeout, webServiceInfo.WebServiceUsesSsl, webServiceInfo.UseSoapEnabled, webServiceInfo.UseOdataEnabled, NavWebServiceAuthenticationType.Windows, webServiceInfo.Type, webServiceInfo.UserId, webServiceInfo.Password, webServiceInfo.Domain, webServiceInfo.TenantId, "", "", "", "", callerIsJetHub);
					case NavWebServiceAuthenticationType.UserName:
						return this.GetWebService(webServiceInfo.Name, webServiceInfo.WebServiceServer, webServiceInfo.WebServicePort, webServiceInfo.WebServiceInstance, webServiceInfo.WebServiceTimeout, webServiceInfo.WebServiceUsesSsl, webServiceInfo.UseSoapEnabled, webServiceInfo.UseOdataEnabled, NavWebServiceAuthenticationType.UserName, webServiceInfo.Type, webServiceInfo.UserId, webServiceInfo.Password, "", webServiceInfo.TenantId, "", "", "", "", callerIsJetHub);
					case NavWebServiceAuthenticationType.NavUserPassword:
						return this.GetWebService(webServiceInfo.Name, webServiceInfo.WebServiceServer, webServiceInfo.WebServicePort, webServiceInfo.WebServiceInstance, webServiceInfo.WebServiceTimeout, webServiceInfo.WebServiceUsesSsl, webServiceInfo.UseSoapEnabled, webServiceInfo.UseOdataEnabled, NavWebServiceAuthenticationType.NavUserPassword, webServiceInfo.Type, webServiceInfo.UserId, webServiceInfo.Password, "", webServiceInfo.TenantId, "", "", "", "", callerIsJetHub);

					case NavWebServiceAuthenticationType.Office365:
						return this.GetWebService(webServiceInfo.Name, webServiceInfo.WebServiceServer, webServiceInfo.WebServicePort, webServiceInfo.WebServiceInstance, webServiceInfo.WebServiceTimeout, webServiceInfo.WebServiceUsesSsl, webServiceInfo.UseSoapEnabled, webServiceInfo.UseOdataEnabled, NavWebServiceAuthenticationType.Office365, webServiceInfo.Type, "", "", "", webServiceInfo.TenantId, webServiceInfo.Office365AzureActiveDirectoryTenantId, webServiceInfo.Office365ClientApplicationId, webServiceInfo.Office365ServerApplicationIdUri, "", callerIsJetHub, webServiceInfo.Microsoft365AzureActiveDirectorySecret, webServiceInfo.Microsoft365UserAccountId);

					case NavWebServiceAuthenticationType.Dynamics365:
						return this.GetWebService(webServiceInfo.Name, webServiceInfo.WebServiceServer, webServiceInfo.WebServicePort, webServiceInfo.WebServiceInstance, webServiceInfo.WebServiceTimeout, webServiceInfo.WebServiceUsesSsl, webServiceInfo.UseSoapEnabled, webServiceInfo.UseOdataEnabled, NavWebServiceAuthenticationType.Dynamics365, webServiceInfo.Type, "", "", "", webServiceInfo.TenantId, webServiceInfo.Office365AzureActiveDirectoryTenantId, webServiceInfo.Office365ClientApplicationId, webServiceInfo.Office365ServerApplicationIdUri, webServiceInfo.Dynamics365AuthenticationTenant, callerIsJetHub, webServiceInfo.Microsoft365AzureActiveDirectorySecret, webServiceInfo.Microsoft365UserAccountId);

					// Unknown authentication types fall back to Windows with every credential
					// empty and callerIsJetHub forced to false.
					default:
						return this.GetWebService(webServiceInfo.Name, webServiceInfo.WebServiceServer, webServiceInfo.WebServicePort, webServiceInfo.WebServiceInstance, webServiceInfo.WebServiceTimeout, webServiceInfo.WebServiceUsesSsl, webServiceInfo.UseSoapEnabled, webServiceInfo.UseOdataEnabled, NavWebServiceAuthenticationType.Windows, webServiceInfo.Type, "", "", "", "", "", "", "", "", false);
				}
			}

			// Info that is not web-service info also uses Windows with empty credentials and
			// tenant, but keeps callerIsJetHub.
			return this.GetWebService(info.Name, info.WebServiceServer, info.WebServicePort, info.WebServiceInstance, info.WebServiceTimeout, info.WebServiceUsesSsl, info.UseSoapEnabled, info.UseOdataEnabled, NavWebServiceAuthenticationType.Windows, info.Type, "", "", "", "", "", "", "", "", callerIsJetHub);
		}

		/// <summary>
		/// Every cached domain is unloaded before the cache is cleared. Any DynamicNavWebService
		/// proxy obtained earlier then points into an unloaded domain.
		/// </summary>
		public void Reset()
		{
			foreach (var ws in WebServices.Values)
			{
				AppDomain.Unload(ws.AppDomain);
			}

			WebServices.Clear();
		}

		private AppDomain CreateAppDomain()
		{
			// The new domain's base is the directory of the executing assembly, taken from
			// CodeBase as a local path. An empty private bin path makes assembly lookups use that
			// directory alone.
			var setup = new AppDomainSetup();
			var appBaseDir = new Uri(Assembly.GetExecutingAssembly().CodeBase).LocalPath;
			setup.ApplicationBase = Path.GetDirectoryName(appBaseDir);
			setup.PrivateBinPath = String.Empty;

			// A GUID name keeps every domain distinct. Null evidence gives it the current domain's
			// evidence.
			return AppDomain.CreateDomain(Guid.NewGuid().ToString(), null, setup);
		}

		private DynamicNavWebService CreateServiceInAppDomain(AppDomain appDomain, string server, int port,
			string instance, int timeout, bool useSsl, bool useSoapEnabled, bool useOdataEnabled, NavWebServiceAuthenticationType authenticationType, GartaDex.DataSourceType dataSourceType, string username, string password, string domain, string tenantId, string office365AzureActiveDirectoryTenantId, string office365ClientApplicationId, string office365ServerApplicationId, string dynamics365AuthenticationTenant,
			bool callerIsJetHub = false, string microsoft365AzureActiveDirectorySecret = "", string microsoft365UserAccountId = "", string microsoftAuthenticationReturnUri = "", bool preloadingDataSourceSchema = false)
		{
			DynamicNavWebService instanceInAppDomain;

			// With an empty PrivateBinPath, this resolves to the DLL directly in the domain's base
			// directory.
			var assemblyLocation = Path.Combine(Path.Combine(appDomain.BaseDirectory, appDomain.SetupInformation.PrivateBinPath), WebServicesAssemblyName);

			// Lets the current domain locate assemblies next to this one while the remote proxy is
			// unwrapped.
			AppDomain.CurrentDomain.AssemblyResolve += this.CurrentDomain_AssemblyResolve;

			// Logging counts as on only when the logger is active and has a file path. The flag
			// and the path are handed to the new domain's instance.
			var isLogging = JetLogger.Instance.IsLogging && !string.IsNullOrEmpty(JetLogger.Instance.LogFilePath);

			try
			{
				// The argument array is positional. Its order must match a DynamicNavWebService
				// constructor exactly, or creation fails at run time.
				instanceInAppDomain = (DynamicNavWebService)appDomain.CreateInstanceFromAndUnwrap(assemblyLocation,
					DynamicNavWebServiceClassName, false, BindingFlags.CreateInstance, null,
					new object[]
					{
						server,
						port,
						instance,
						timeout,
						useSsl,
						useSoapEnabled,
						useOdataEnabled,
						authenticationType,
						username,
						password,
						domain,
						tenantId,
						office365AzureActiveDirectoryTenantId,
						office365ClientApplicationId,
                        office365ServerApplicationId,
						isLogging, JetLogger.Instance.LogFilePath, dynamics365AuthenticationTenant, callerIsJetHub, microsoft365AzureActiveDirectorySecret, microsoft365UserAccountId, microsoftAuthenticationReturnUri, preloadingDataSourceSchema
					}, null, null);
			}
			catch (TargetInvocationException)
			{
				// If the constructor throws inside the new domain, the service is built in the
				// current domain with the same arguments instead.
				instanceInAppDomain = new DynamicNavWebService(server, port, instance, timeout, useSsl, useSoapEnabled, useOdataEnabled, authenticationType, username, password, domain, tenantId, office365AzureActiveDirectoryTenantId, office365ClientApplicationId, office365ServerApplicationId, isLogging, JetLogger.Instance.LogFilePath, dynamics365AuthenticationTenant, callerIsJetHub, microsoft365AzureActiveDirectorySecret, microsoft365UserAccountId, microsoftAuthenticationReturnUri, preloadingDataSourceSchema);
			}

			return instanceInAppDomain;
		}

		private Assembly CurrentDomain_AssemblyResolve(object sender, ResolveEventArgs args)
		{
			try
			{
				var assembly = Assembly.GetExecutingAssembly();

				if (assembly.FullName == args.Name)
				{
					return assembly;
				}

				var assemblyName = args.Name.Split(',')[0];
				var dllPath = Path.Combine(Path.GetDirectoryName(new Uri(assembly.CodeBase).LocalPath), assemblyName) + ".dll";
				if (File.Exists(dllPath))
				{
					return Assembly.LoadFrom(dllPath);
				}
			}
			catch (SystemException)
			{
			}

			return null;
		}
	}
}
