/*
 * Keeps one gRPC channel per connection string in a process-wide singleton, building each channel
 * on first request from the string's host, port, trust store, token and authentication settings.
 * GetChannel returns the cached channel, creating it under a static lock.
 * DecrementChannelUsageAsync lowers a per-string counter; only when orphan disposal is enabled
 * does it remove and shut down the channel once that counter reaches zero or less. The shared
 * Instance is built with orphan disposal off, so its channels stay cached for the life of the
 * process.
 */
using Grpc.Core;
using SelviZa.Stelvio.Auth.Client;
using SelviZa.Stelvio.Auth.Common;
using SelviZa.Stelvio.Auth.Grpc.Client;
using SelviZa.Stelvio.Common.Grpc;
using SelviZa.Stelvio.Core.Utils;
using SelviZa.Stelvio.Reporting.Common.Exceptions;
using System;
using System.Collections.Concurrent;
using System.Diagnostics.CodeAnalysis;
using System.IO;
using System.Threading;
using System.Threading.Tasks;

namespace SelviZa.Stelvio.Reporting.GrpcClient
{
    [ExcludeFromCodeCoverage]
    public class ChannelPool : IChannelPool
    {
        #region constants
        /// <summary>
        /// 1000 * 30 gives 30 000 ms between keepalive pings; because
        /// keepalive_permit_without_calls is set below, pings are sent even when no call is active.
        /// </summary>
        private const int KEEP_ALIVE_TIME_MS = 1000 * 30;
        /// <summary>
        /// A keepalive ping left unanswered for 60 000 ms lets gRPC treat the connection as dead.
        /// </summary>
        private const int KEEP_ALIVE_TIMEOUT_MS = 1000 * 60;
        #endregion
        private readonly Func<string, ChannelBase> _channelCreator;
        /// <summary>
        /// Keyed by the exact connection string text, so two strings that differ only in key order
        /// or spacing get separate channels.
        /// </summary>
        private readonly ConcurrentDictionary<string, ChannelBase> _channels;
        /// <summary>
        /// Usage count per connection string, read and lowered by DecrementChannelUsageAsync.
        /// </summary>
        private readonly ConcurrentDictionary<string, int> _channelUsage;
        /// <summary>
        /// When false, DecrementChannelUsageAsync never removes or shuts down a channel.
        /// </summary>
        private readonly bool _disposeOrphanChannels;
        #region lazy initialization

        /// <summary>
        /// ExecutionAndPublication makes the pool and its channel factory get created only once,
        /// even when several threads read Instance at the same time.
        /// </summary>
        private static readonly Lazy<ChannelPool> _lazy = new Lazy<ChannelPool>(
            () => new ChannelPool(connectionString =>
            {
                // Every new channel starts by parsing the connection string; a missing Host or
                // Port or a non-numeric Port throws here, and GetOrAdd then stores nothing.
                var connectionStringBuilder = new CloudConnectorConnectionStringBuilder { ConnectionString = connectionString };
                var host = GetHost(connectionStringBuilder);
                var port = GetPort(connectionStringBuilder);
                var accessToken = connectionStringBuilder.AccessToken;
                // Without an AccessToken in the string, a token is requested from the auth service
                // at the same host and port using the trust store; with one, that fixed token is
                // returned each time.
                var getToken = string.IsNullOrEmpty(accessToken) ?
                    (GetAccessTokenDelegate)(trustStore => GrpcGetAuthToken.GetAuthToken(host, port, trustStore)) :
                    trustStore => new AuthToken { AccessToken = accessToken };
                var sslCredentials = GetChannelCredentials(connectionStringBuilder, getToken);
                var channelOptions = new ChannelOption[]
                                     {
                                         new ChannelOption("grpc.keepalive_time_ms", KEEP_ALIVE_TIME_MS),
                                         new ChannelOption("grpc.keepalive_timeout_ms", KEEP_ALIVE_TIMEOUT_MS),
                                         new ChannelOption("grpc.keepalive_permit_without_calls", 1),
                                         new ChannelOption("grpc.http2.max_pings_without_data", 0),
                                         new ChannelOption("grpc.use_local_subchannel_pool", 1)
                                     };
                // Each underlying Channel made by the inner factory shares the same host, port,
                // credentials and options; the shutdown callback runs the channel's ShutdownAsync
                // through AsyncContextRunner.
                return new MultiConnectionChannel(host, _ => new Channel(host, port, sslCredentials, channelOptions),
                    new PoolSettings(10000L, 20, 100), channel => new AsyncContextRunner().Run(channel.ShutdownAsync));
            }, disposeOrphanChannels: false),
            LazyThreadSafetyMode.ExecutionAndPublication);
        #endregion
        #region private constructor
        private ChannelPool(Func<string, ChannelBase> channelCreator, bool disposeOrphanChannels)
        {
            _channels = new ConcurrentDictionary<string, ChannelBase>();
            _channelUsage = new ConcurrentDictionary<string, int>();
            _channelCreator = channelCreator ?? throw new ArgumentNullException(nameof(channelCreator));
            _disposeOrphanChannels = disposeOrphanChannels;
        }
        #endregion
        #region public properties
        // ReSharper disable once MemberHidesStaticFromOuterClass
        public static ChannelPool Instance => _lazy.Value;
        #endregion
        #region public interface
        /// <summary>
        /// Please make sure to call DecrementChannelUsageAsync when channel usage is complete.
        /// </summary>
        public ChannelBase GetChannel(string connectionString)
        {
            // This is the only interface to the channel pool so lock the entire method to prevent race conditions 
            lock (_channelAccessLock)
            {
                // The lock lets the creator run at most once per key, since GetOrAdd on its own
                // may call the factory on several racing threads. If the creator throws, no entry
                // is stored and the next call tries again.
                return _channels.GetOrAdd(connectionString, _channelCreator);
            }
        }
        /// <summary>
        /// A channel should be disposed (shutdown) when the last connection using it is closed.
        /// To allow for this operation to succeed, client connections are required to track the usage by calling this method when connection is disposed of.
        /// Until this method is called, the channel remain usbale for all other connections.
        /// </summary>
        public async Task DecrementChannelUsageAsync(string connectionString)
        {
            // AddOrUpdate adds 0 for an unseen string and subtracts 1 otherwise: an unseen string
            // gives 0, a count of 1 gives 0 and a count of 0 gives -1, and each of these passes
            // the <= 0 test. TryRemove hands the channel to only one of several racing callers, so
            // it is shut down once.
            if (_channelUsage.AddOrUpdate(connectionString, 0, (_, count) => count - 1) <= 0 &&
                _disposeOrphanChannels &&
                _channels.TryRemove(connectionString, out var channel))
            {
                // The channel is out of the dictionary before shutdown, so a later GetChannel for
                // the same string builds a new one.
                await channel.ShutdownAsync();
            }
        }
        #endregion
        #region private interface
        /// <summary>
        /// Receives the trust store path, which the token request uses.
        /// </summary>
        private delegate AuthToken GetAccessTokenDelegate(string trustStore);
        private static ChannelCredentials GetChannelCredentials(CloudConnectorConnectionStringBuilder connectionStringBuilder, GetAccessTokenDelegate getToken)
        {
            ChannelCredentials sslCredentials;
            // A trust store path must name an existing file, and its text is passed to
            // SslCredentials as the root certificates; without a path, SslCredentials uses gRPC's
            // default roots.
            if (!string.IsNullOrEmpty(connectionStringBuilder.TrustStore))
            {
                if (!File.Exists(connectionStringBuilder.TrustStore))
                {
                    throw new FileNotFoundException("Certificate file not found", connectionStringBuilder.TrustStore);
                }

                sslCredentials = new SslCredentials(File.ReadAllText(connectionStringBuilder.TrustStore));

            }
            else
            {
                sslCredentials = new SslCredentials();
            }
            // Authenticate reads as true unless the string sets it to a parseable false, so tokens
            // are attached by default. The lambda calls getToken synchronously and wraps the token
            // in a completed task.
            if (connectionStringBuilder.Authenticate)
            {
                sslCredentials = sslCredentials.ComposeJwtCallCredentials(() =>
                    Task.FromResult(getToken(connectionStringBuilder.TrustStore).AccessToken));
            }
            return sslCredentials;
        }
        private static string GetHost(CloudConnectorConnectionStringBuilder connectionStringBuilder)
        {
            if (string.IsNullOrEmpty(connectionStringBuilder.Host))
            {
                throw new CloudConnectorException($"Cloud connector connection string is missing the mandatory {nameof(CloudConnectorConnectionStringBuilder.Host)}");
            }

            // The bare Host value is expanded for the data-access service before use.
            return HostNameUtils.ExpandHostName(connectionStringBuilder.Host,
                HostServiceType.DataAccess);
        }
        private static int GetPort(CloudConnectorConnectionStringBuilder connectionStringBuilder)
        {
            if (string.IsNullOrEmpty(connectionStringBuilder.Port))
            {
                throw new CloudConnectorException($"Cloud connector connection string is missing the mandatory {nameof(CloudConnectorConnectionStringBuilder.Port)}");
            }
            // For example, Port=443 gives 443, while Port=abc or Port=99999999999 fails
            // int.TryParse and throws.
            if (!int.TryParse(connectionStringBuilder.Port, out var port))
            {
                throw new CloudConnectorException($"Cloud connector connection string {nameof(CloudConnectorConnectionStringBuilder.Port)} '{connectionStringBuilder.Port}' is not a valid integer");
            }
            return port;
        }
        #endregion
        #region variables
        /// <summary>
        /// Static, so it serialises GetChannel across every ChannelPool instance.
        /// </summary>
        private static readonly object _channelAccessLock = new object();
        #endregion
    }
}
