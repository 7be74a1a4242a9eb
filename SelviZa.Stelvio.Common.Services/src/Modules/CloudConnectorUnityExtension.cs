/*
 * Wires a named service's logging and shared core services into a Unity container. The constructor
 * checks its arguments and sets dev mode on the process-wide LogContext as soon as the extension
 * is built. Initialize then registers the method-call interception types, adds a LoggerExtension
 * with user, machine, tenant and custom-field data, and registers container-lifetime singletons.
 * Working-directory lookups read the configuration key formed by prefixing the service name.
 */
using Microsoft.Extensions.Configuration;
using SelviZa.Stelvio.Common.Unity;
using SelviZa.Stelvio.Core.Configuration;
using SelviZa.Stelvio.Core.Configuration.Models;
using SelviZa.Stelvio.Core.IO;
using SelviZa.Stelvio.Core.Module;
using SelviZa.Stelvio.Common.Logging.Unity;
using System;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.IO.Abstractions;
using Unity;
using Unity.Injection;
using Newtonsoft.Json;
using static System.Environment;
using SelviZa.Stelvio.Logging;
using SelviZa.Stelvio.Common.Logging;
using SelviZa.Stelvio.Common.Logging.Interceptors;

namespace SelviZa.Stelvio.Common.Services.Modules
{
    /// <summary>
    /// Class for sharing common Unity Extension code between different CloudConnector services
    /// </summary>
    [ExcludeFromCodeCoverage]
    public class CloudConnectorUnityExtension : UnityContainerExtensionBase
    {
        /// <summary>
        /// Configuration section whose value is parsed as a JSON object of string pairs and passed
        /// to the log environment.
        /// </summary>
        private const string CUSTOM_LOGS_SECTION = "CLOUDCONNECTOR_LOGS";
        /// <summary>
        /// Environment variable for the tenant id; when it is unset, the user's domain name is used
        /// instead.
        /// </summary>
        private const string TENANT_ID_VARIABLE_NAME = "CLOUDCONNECTOR_TENANTID";
        private readonly IConfiguration _configuration;
        /// <summary>
        /// Injection members applied only to the ConfigFileManager registration, so its calls go
        /// through these interceptors.
        /// </summary>
        private readonly InjectionMember[] _interceptors;
        private readonly bool _isDevMode;
        private readonly string _serviceName;

        /// <summary>
        /// CloudConnector Unity constructor
        /// </summary>
        /// <param name="serviceName"></param>
        /// <param name="configuration"></param>
        /// <param name="isDevMode"></param>
        /// <param name="interceptors"></param>
        public CloudConnectorUnityExtension(string serviceName, IConfiguration configuration, bool isDevMode, InjectionMember[] interceptors)
        {
            // The service name prefixes configuration keys and names the logger, so null, empty
            // and whitespace names are rejected.
            if (string.IsNullOrWhiteSpace(serviceName))
            {
                throw new ArgumentException("Value cannot be null or whitespace.", nameof(serviceName));
            }

            _serviceName = serviceName;
            _configuration = configuration ?? throw new ArgumentNullException(nameof(configuration));
            _isDevMode = isDevMode;
            // Null is rejected but an empty array is allowed, which registers ConfigFileManager
            // without interception.
            _interceptors = interceptors ?? throw new ArgumentNullException(nameof(interceptors));

            // Set the DevMode for the current log context
            LogContext.Instance.IsDevMode = _isDevMode;
        }

        /// <summary>
        /// This method is called by the framework. It registers the method call logging, the logger and the core dependencies.
        /// </summary>
        protected override void Initialize()
        {
            // Get container reference
            IUnityContainer container = Container;

            // First, register interceptors
            RegisterMethodCallLogging(container);

            // Register CloudConnectorLogger
            IConfigurationSection customLogsConfig = _configuration.GetSection(CUSTOM_LOGS_SECTION);
            // When the section is absent, null is passed, so the log environment gets no custom
            // fields.
            IDictionary<string, string> customLog = customLogsConfig.Exists() ? JsonConvert.DeserializeObject<IDictionary<string, string>>(customLogsConfig.Value) : null;
            string tenantId = GetEnvironmentVariable(TENANT_ID_VARIABLE_NAME) ?? UserDomainName;
            container.AddExtension(new LoggerExtension("cloudconnector-saas", "cloudconnector-server", _serviceName, new LogEnvironment(UserName, MachineName, tenantId, customLog)));

            // Core dependencies
            container.RegisterFactory<IContainerProvider>(c => new UnityContainerProvider(c), ContainerControlledLifetime());
            // Resolves the unnamed IFileSystem registration, which is separate from the "local"
            // one registered below.
            container.RegisterFactory<ApplicationPath>(c =>
            {
                IFileSystem fileSystem = c.Resolve<IFileSystem>();
                string workingDirectory = GetWorkingDirectoryPath();
                return new ApplicationPath(fileSystem, workingDirectory);
            }, ContainerControlledLifetime());
            container.RegisterType<IFileSystem, FileSystem>("local", ContainerControlledLifetime());
            // Builds its own ApplicationPath over the "local" file system instead of resolving the
            // registered ApplicationPath, so temp directories always use the local disk.
            container.RegisterFactory<ITempDirectoryProvider>(c =>
            {
                IFileSystem localFileSystem = c.Resolve<IFileSystem>("local");
                IApplicationPath applicationPath = new ApplicationPath(localFileSystem, GetWorkingDirectoryPath());
                return new TempDirectoryProvider(localFileSystem, applicationPath);
            }, ContainerControlledLifetime());
            container.RegisterType<IConfigFileManager, ConfigFileManager>(ContainerControlledLifetime(), _interceptors);
            // The callback captures the dev-mode flag given to the constructor, so consumers read
            // that fixed value.
            container.RegisterFactory<GetIsDevModeCallback>(c => new GetIsDevModeCallback(() => _isDevMode), ContainerControlledLifetime());
            container.RegisterFactory<ISerializer>(c => new JsonTextSerializer(), ContainerControlledLifetime());
        }

        /// <summary>
        /// Builds a service configuration key with the format serviceName:key
        /// </summary>
        /// <param name="key"></param>
        /// <returns></returns>
        protected string ServiceConfigKey(string key)
        {
            // For example, service "BigQuery" and key "WorkingDirectory" give
            // "BigQuery:WorkingDirectory", where the colon is the section separator in
            // Microsoft.Extensions.Configuration.
            return _serviceName + ":" + key;
        }

        private string GetWorkingDirectoryPath()
        {
            // Returns null when the key is not configured, and that null is passed on to
            // ApplicationPath.
            return _configuration[ServiceConfigKey(ServiceConfigurationKeys.WORKING_DIR)];
        }

        /// <summary>
        /// Registers all the types required for method call logging.
        /// </summary>
        /// <param name="container"></param>
        private void RegisterMethodCallLogging(IUnityContainer container)
        {
            container.RegisterFactory<IEnvironmentContextLogProvider>(c => new NullEnvironmentContextLogProvider(), ContainerControlledLifetime());
            // Resolves the concrete MethodCallLoggerCallback, not the interface registration
            // below; the factory runs only on first resolve, so the order of these lines does not
            // matter.
            container.RegisterFactory<MethodCallInterceptor>(c => new MethodCallInterceptor(c.Resolve<MethodCallLoggerCallback>()), ContainerControlledLifetime());
            container.RegisterType<IMethodCallInterceptorCallback, MethodCallLoggerCallback>(ContainerControlledLifetime());
        }
    }
}
