using System.Collections.Generic;
using SelviZa.Stelvio.Common.Logging;
using SelviZa.Stelvio.Logging.Abstractions;

namespace SelviZa.Stelvio.Common.Services.Modules
{
    /// <summary>
    /// Implementation of IEnvironmentContextLogProvider that does nothing. Supposed to be a default implementation inside the framework
    /// </summary>
    public class NullEnvironmentContextLogProvider : IEnvironmentContextLogProvider
    {
        /// <summary>
        /// A new empty dictionary is returned on every call, so callers may add to it without
        /// affecting other callers.
        /// </summary>
        public Dictionary<string, object> GetEnvironmentContext(ILog log)
        {
            return new Dictionary<string, object>();
        }
    }
}
