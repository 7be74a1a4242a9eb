namespace SelviZa.Stelvio.Common.Grpc {
    /// <summary>
    /// Limits of a <see cref="MultiConnectionChannel"/>.
    /// </summary>
    public class PoolSettings {
        /// <param name="idleTimeoutMilliseconds">How long an extra connection may stay unused before it is closed; also the check interval.</param>
        /// <param name="maxConnections">The most connections the pool opens.</param>
        /// <param name="maxCallsPerConnection">Calls one connection carries before another is opened.</param>
        public PoolSettings(long idleTimeoutMilliseconds, int maxConnections, int maxCallsPerConnection) {
            IdleTimeoutMilliseconds = idleTimeoutMilliseconds;
            MaxConnections = maxConnections < 1 ? 1 : maxConnections;
            MaxCallsPerConnection = maxCallsPerConnection < 1 ? 1 : maxCallsPerConnection;
        }

        public long IdleTimeoutMilliseconds { get; }
        public int MaxCallsPerConnection { get; }
        public int MaxConnections { get; }
    }
}
