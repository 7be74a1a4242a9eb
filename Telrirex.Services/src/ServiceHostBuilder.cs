/*
 * Collects WCF hosting settings for one service type through a fluent API and turns them into a
 * configured ServiceHost. The constructors find the service contracts (the service class itself
 * and its interfaces that carry ServiceContractAttribute) and register each with an empty endpoint
 * list. ConfigureContract then fills a contract's list with relative address and binding pairs,
 * checking each binding scheme against the base addresses. Build creates the host from the base
 * addresses whose scheme some binding uses, then sets authentication and authorization, adds
 * endpoints, behaviors and optional metadata endpoints, and hooks a prefix address filter onto
 * each endpoint dispatcher once the host opens. Build needs at least one successful
 * ConfigureContract call first, or it throws.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Runtime.CompilerServices;
using System.ServiceModel;
using System.ServiceModel.Dispatcher;
using System.ServiceModel.Channels;
using System.ServiceModel.Description;
using Telrirex.Services.AccessManagement;

namespace Telrirex.Services
{
    /// <summary>
    /// Builds a <cref see="ServiceHost" /> for a service by creating the host and providing hosting boilerplate.
    /// </summary>
    public class ServiceHostBuilder<TService>
        : IServiceHostBuilder
    {
        #region Properties
        /// <summary>
        /// Gets the base address Uris.
        /// </summary>
        private List<Uri> BaseAddresses { get; } = new List<Uri>();
        /// <summary>
        /// Always typeof(TService); it selects the contracts, supplies attribute behaviors, and is
        /// handed to the ServiceHost constructor when no instance was supplied.
        /// </summary>
        private Type ServiceClass { get; set; }
        /// <summary>
        /// Null unless the instance constructor ran; when set, GetServiceHost hosts this object
        /// instead of the type.
        /// </summary>
        private object ServiceInstance { get; set; }
        /// <summary>
        /// Set only by AddMexEndpoints and read in Build.
        /// </summary>
        private bool IncludeMetadataEndpoint { get; set; }
        /// <summary>
        /// Keyed by contract type; a key holding an empty array is a contract that was found but
        /// not configured, and Build adds no endpoint for it.
        /// </summary>
        private Dictionary<Type, EndpointConfiguration[]> Endpoints { get; } = new Dictionary<Type, EndpointConfiguration[]>();
        /// <summary>
        /// Added to the host in list order, before behaviors taken from the service class's
        /// attributes.
        /// </summary>
        private List<IServiceBehavior> ServiceBehaviors { get; } = new List<IServiceBehavior>();
        #endregion

        #region Constructors
        public ServiceHostBuilder(Uri[] baseAddresses)
        {
            // An empty array is rejected before any contract discovery happens.
            if (baseAddresses != null && baseAddresses.Length < 1)
            {
                throw new ArgumentException("At least one base address must be provided.");
            }

            // Service class is itself a contract
            ServiceClass = typeof(TService);
            // The class's own attributes are checked, so a class marked as a contract is
            // registered under its own type.
            if (ServiceClass.CustomAttributes.Any(ca => ca.AttributeType == typeof(ServiceContractAttribute)))
            {
                Endpoints[ServiceClass] = new EndpointConfiguration[0];
            }

            // Service contracts come from implemented interfaces
            foreach (Type i in ServiceClass.GetInterfaces().Where(i => i.CustomAttributes.Any(ca => ca.AttributeType == typeof(ServiceContractAttribute))))
            {
                // GetInterfaces also returns inherited interfaces, so a marked base interface
                // becomes its own contract key.
                Endpoints[i] = new EndpointConfiguration[0];
            }

            // If neither the class nor any interface is marked, there is nothing to host.
            if (!Endpoints.Any())
            {
                throw new ArgumentException($"No ServiceContracts found on {ServiceClass}.");
            }

            // Base addresses are stored only after the contract checks pass.
            BaseAddresses.AddRange(baseAddresses);
        }

        /// <summary>
        /// Service is already instantiated
        /// </summary>
        public ServiceHostBuilder(TService serviceInstance, Uri[] baseAddresses)
            : this(baseAddresses)
        {
            // The chained constructor runs first, so base address and contract errors are raised
            // before a null instance is.
            if (serviceInstance == null)
            {
                throw new ArgumentNullException(nameof(serviceInstance));
            }

            ServiceInstance = serviceInstance;
        }
        #endregion

        #region Public Functions
        /// <summary>
        /// Configures the bindings for the provided contract.
        /// </summary>
        /// <param name="configuration">The configuration which defines at least one binding for the contract.</param>
        public ServiceHostBuilder<TService> ConfigureContract<TContract>(Action<Dictionary<string, Binding>> configuration)
        {
            if (configuration == null)
            {
                throw new ArgumentNullException(nameof(configuration));
            }

            // TContract must be one of the contracts found in the constructor; any other type
            // throws, even one TService implements without the attribute.
            if (!Endpoints.ContainsKey(typeof(TContract)))
            {
                throw new InvalidOperationException("Contract not supported");
            }

            // Get endpoint configuration definitions and fill the endpoints for the contract
            Dictionary<string, Binding> configurations = new Dictionary<string, Binding>();
            // The callback fills a map from relative address to binding, so each relative address
            // can appear only once per contract.
            configuration(configurations);

            // A callback that adds nothing is rejected and leaves the contract's earlier endpoints
            // in place.
            if (configurations.Count == 0)
            {
                throw new InvalidOperationException("At least one endpoint must be defined.");
            }

            // Define the endpoints
            Endpoints[typeof(TContract)] =
                (from config in configurations
                 select new EndpointConfiguration
                 {
                     // A repeated call for the same contract replaces its earlier endpoints rather
                     // than adding to them.
                     RelativeAddress = config.Key,
                     Binding = config.Value
                 }).ToArray();

            // Verify the uri to binding scheme match-ups
            string[] bindingSchemes = Endpoints[typeof(TContract)].Select(b => b.Binding.Scheme.ToLower()).Distinct().ToArray();
            IEnumerable<string> baseAddressSchemes = BaseAddresses.Select(b => b.Scheme.ToLower());
            // Every binding scheme needs a base address with that scheme; with only an https base
            // address, adding a net.tcp binding throws. The endpoints were already assigned above
            // when this check runs.
            if (bindingSchemes.Any(s => !baseAddressSchemes.Contains(s)))
            {
                throw new InvalidOperationException("No base address exists for a provided binding.");
            }

            return this;
        }

        /// <summary>
        /// Adds the Mex endpoints.
        /// </summary>
        public ServiceHostBuilder<TService> AddMexEndpoints()
        {
            // Only sets a flag; the metadata behavior and endpoints are created in Build.
            IncludeMetadataEndpoint = true;
            return this;
        }

        public ServiceHostBuilder<TService> AddServiceBehavior(IServiceBehavior serviceBehavior)
        {
            if (serviceBehavior == null)
            {
                throw new ArgumentNullException(nameof(serviceBehavior));
            }

            // The host's behavior collection is keyed by type, so adding two behaviors of the same
            // type makes Build throw when it adds them.
            ServiceBehaviors.Add(serviceBehavior);
            return this;
        }

        /// <summary>
        /// Builds the <cref see="ServiceHost" />.
        /// </summary>
        public ServiceHost Build()
        {
            // The host receives only the base addresses for schemes that the configured bindings
            // use.
            ServiceHost host = GetServiceHost();
            // Authentication and authorization are set on the host before any endpoint is added.
            ApplyDefaultSecurity(host);

            // Add Service Endpoints
            bool endpointCreated = false;
            // Contracts that still hold an empty array contribute no endpoints here.
            foreach (Type contract in Endpoints.Keys)
            {
                // Add an endpoint for each contract
                foreach (EndpointConfiguration configuration in Endpoints[contract])
                {
                    // WCF resolves the relative address against the base address whose scheme
                    // matches the binding.
                    ServiceEndpoint endpoint = host.AddServiceEndpoint(contract, configuration.Binding, configuration.RelativeAddress);
                    // Mono's WCF does not take contract behaviors from the contract's attributes.
                    foreach (IContractBehavior contractBehavior in contract.GetCustomAttributes(true).OfType<IContractBehavior>().Where(b => !endpoint.Contract.Behaviors.Contains(b.GetType())))
                    {
                        // The type filter skips attributes whose behavior type the contract
                        // already holds, since the keyed collection would reject a second one.
                        endpoint.Contract.Behaviors.Add(contractBehavior);
                    }
                    endpointCreated = true;
                }
            }

            // Reached when every contract still has an empty array, meaning no ConfigureContract
            // call succeeded.
            if (!endpointCreated)
            {
                throw new InvalidOperationException("No configurations were provided for the service endpoints.");
            }

            foreach (IServiceBehavior behavior in ServiceBehaviors)
            {
                // Explicit behaviors go in first, so when one shares a type with an attribute
                // behavior, the explicit one is kept and the attribute one is skipped below.
                host.Description.Behaviors.Add(behavior);
            }

            // Nor service behaviors from the service class's attributes.
            foreach (IServiceBehavior behavior in ServiceClass.GetCustomAttributes(true).OfType<IServiceBehavior>().Where(b => !host.Description.Behaviors.Contains(b.GetType())))
            {
                host.Description.Behaviors.Add(behavior);
            }
            // Mono matches the endpoint address exactly; the clients address it with a trailing slash.
            host.Opened += (sender, e) =>
            {
                // This runs after Open, when the channel dispatchers exist. A prefix filter on the
                // endpoint address also accepts the same address with a trailing slash or a longer
                // path.
                foreach (EndpointDispatcher dispatcher in host.ChannelDispatchers.OfType<ChannelDispatcher>().SelectMany(c => c.Endpoints))
                    dispatcher.AddressFilter = new PrefixEndpointAddressMessageFilter(dispatcher.EndpointAddress);
            };

            // Add Mex Endpoints
            if (IncludeMetadataEndpoint)
            {
                // The mex endpoints added below need this behavior on the host to serve metadata.
                host.Description.Behaviors.Add(new ServiceMetadataBehavior());
                // Produces one mex endpoint per distinct binding scheme across all contracts; two
                // https bindings and one net.tcp binding give https and net.tcp.
                string[] mexToCreate = Endpoints.Values.SelectMany(ec => ec.Select(b => b.Binding.Scheme.ToLower())).Distinct().ToArray();
                foreach (string scheme in mexToCreate)
                {
                    // Each mex endpoint uses the relative address mex under its scheme's base
                    // address; schemes other than these three, such as net.pipe, get no mex
                    // endpoint.
                    switch (scheme)
                    {
                        case "http":
                            host.AddServiceEndpoint(ServiceMetadataBehavior.MexContractName, MetadataExchangeBindings.CreateMexHttpBinding(), "mex");
                            break;
                        case "https":
                            host.AddServiceEndpoint(ServiceMetadataBehavior.MexContractName, MetadataExchangeBindings.CreateMexHttpsBinding(), "mex");
                            break;
                        case "net.tcp":
                            host.AddServiceEndpoint(ServiceMetadataBehavior.MexContractName, MetadataExchangeBindings.CreateMexTcpBinding(), "mex");
                            break;
                    }
                }
            }

            return host;
        }
        #endregion

        #region Private Functions
        private ServiceHost GetServiceHost()
        {
            // Build the base addresses for the host
            string[] schemes = Endpoints.Values
                .SelectMany(ec => ec.Select(b => b.Binding.Scheme.ToLower())).Distinct().ToArray();
            // With http and https base addresses but only https bindings, the host gets just the
            // https address.
            Uri[] baseAddresses = BaseAddresses.Where(b => schemes.Contains(b.Scheme.ToLower())).ToArray();

            if (ServiceInstance != null)
            {
                return new ServiceHost(ServiceInstance, baseAddresses);
            }

            return new ServiceHost(ServiceClass, baseAddresses);
        }

        private void ApplyDefaultSecurity(ServiceHost serviceHost)
        {
            // Mono's WCF has no service authentication; there every call runs as the anonymous
            // principal.
            if (typeof(ServiceHostBase).GetProperty("Authentication") != null)
            {
                // The reflection check above guards this call, so it only happens where
                // ServiceHostBase has an Authentication property.
                ApplyAuthentication(serviceHost);
            }

            // Custom mode lets the authorization side supply the caller's principal, and
            // JetAuthorizationManager is consulted for access on each call.
            serviceHost.Authorization.PrincipalPermissionMode = PrincipalPermissionMode.Custom;
            serviceHost.Authorization.ServiceAuthorizationManager = new JetAuthorizationManager();
        }

        /// <summary>
        /// NoInlining keeps the Authentication property reference inside this separate method, so
        /// it is only resolved if the method is actually called.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        private static void ApplyAuthentication(ServiceHost serviceHost)
        {
            // Allow Anonymous and NTLM
            serviceHost.Authentication.AuthenticationSchemes = AuthenticationSchemes.Ntlm | AuthenticationSchemes.Anonymous;

            // Use custom authentication and authorization
            serviceHost.Authentication.ServiceAuthenticationManager = new JetAuthenticationManager();
        }
        #endregion

        #region Inner Classes
        /// <summary>
        /// Pairs one binding with its relative address; ConfigureContract builds these from the
        /// callback's map entries.
        /// </summary>
        private class EndpointConfiguration
        {
            public Binding Binding { get; set; }
            public string RelativeAddress { get; set; }
        }
        #endregion
    }
}
