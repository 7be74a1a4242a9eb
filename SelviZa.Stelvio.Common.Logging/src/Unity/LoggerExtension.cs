/*
 * Unity container extension that wires up logging for one service. Initialize registers a JSON
 * text formatter, an Information-level switch, the shared LogContext, a service-tagged log sink
 * and a factory for config managers, each as one instance per container. ILog is produced lazily
 * by resolving LogFactory and calling CreateLog. The service, source and type names passed to the
 * constructor flow into the sink and its tags.
 */
using System;
using System.Diagnostics.CodeAnalysis;
using SelviZa.Stelvio.Core;
using SelviZa.Stelvio.Core.IO;
using SelviZa.Stelvio.Core.Module;
using SelviZa.Stelvio.Logging;
using SelviZa.Stelvio.Logging.Abstractions;
using SelviZa.Stelvio.Logging.Delegates;
using Microsoft.Extensions.Configuration;
using Serilog;
using Serilog.Core;
using Serilog.Formatting;
using Unity;
using Unity.Lifetime;


namespace SelviZa.Stelvio.Common.Logging.Unity
{
    [ExcludeFromCodeCoverage]
    public class LoggerExtension : global::Unity.Extension.UnityContainerExtension
    {
        public const string SERVICE_CLOUD = "cloudconnector-saas";

        public const string SERVICE_DESKTOP = "cloudconnector-desktop";

        public const string SOURCE_CLIENT = "cloudconnector-client";

        public const string SOURCE_SERVER = "cloudconnector-server";

        private readonly LogEnvironment _logEnvironment;

        private readonly Type _logFormatterType = typeof(LogJsonFormatter);
        private readonly string _serviceName;
        private readonly string _serviceType;
        private readonly string _sourceName;

        public LoggerExtension(
            string serviceName,
            string sourceName,
            string serviceType,
            LogEnvironment logEnvironment)
        {
            // Blank names are rejected up front; serviceName and sourceName go to the sink and
            // serviceType into its tags.
            if (string.IsNullOrWhiteSpace(serviceName))
            {
                throw new ArgumentException("Value cannot be null or whitespace.", nameof(serviceName));
            }

            if (string.IsNullOrWhiteSpace(sourceName))
            {
                throw new ArgumentException("Value cannot be null or whitespace.", nameof(sourceName));
            }

            if (string.IsNullOrWhiteSpace(serviceType))
            {
                throw new ArgumentException("Value cannot be null or whitespace.", nameof(serviceType));
            }

            _serviceName = serviceName;
            _sourceName = sourceName;
            _serviceType = serviceType;
            _logEnvironment = logEnvironment ?? throw new ArgumentNullException(nameof(logEnvironment));
        }

        protected override void Initialize()
        {
            //Specify the formatter type for this application, in this case the JSON log formatter
            Container.RegisterType(typeof(ITextFormatter), _logFormatterType, ContainerControlledLifetime());

            // The switch starts at Information and is registered as an instance, so every resolve
            // of LoggingLevelSwitch returns this same object.
            var loggingLevelSwitch = new LoggingLevelSwitch(Serilog.Events.LogEventLevel.Information);
            Container.RegisterInstance(loggingLevelSwitch);

            //register a factory for the log
            Container.RegisterFactory<ILog>(container => container.Resolve<LogFactory>().CreateLog(),
                ContainerControlledLifetime());

            //register the log context to handle application wide unhandled logging events
            Container.RegisterInstance(typeof(ILogContext), LogContext.Instance, ContainerControlledLifetime());

            //register a log sink
            Container.RegisterFactory<MediatorServiceSink>(
                c =>
                {
                    var sink = new MediatorServiceSink(c.Resolve<ITextFormatter>(), _serviceName, _sourceName, _logEnvironment);
                    // The tag key is fixed, and its value is the service type given to the
                    // constructor.
                    sink.Tags["cloudconnector-type"] = _serviceType;
                    return sink;
                },
                ContainerControlledLifetime());

            Container.RegisterFactory<SeriLoggerConfigManagerFactory>(
                c => new SeriLoggerConfigManagerFactory(configFile =>
                {
                    // This runs each time a config manager is created and initialises LogContext
                    // with the container provider before any config file is read.
                    LogContext.Instance.Initialize(c.Resolve<IContainerProvider>());
                    // The formatter type passed here is the one registered for ITextFormatter
                    // above.
                    return new SeriLoggerConfigManager(c.Resolve<System.IO.Abstractions.IFileSystem>(), c.Resolve<IApplicationPath>(), configFile, _logFormatterType);
                }),
                ContainerControlledLifetime());
        }

        //create a default, container controlled lifetime manager
        private ContainerControlledLifetimeManager ContainerControlledLifetime()
        {
            // A new manager is returned on each call, so each registration gets its own lifetime
            // instance.
            return new ContainerControlledLifetimeManager();
        }
    }
}
