/*
 * Declares a source of named environment values, looked up for a given log.
 */
using System.Collections.Generic;
using SelviZa.Stelvio.Logging.Abstractions;

namespace SelviZa.Stelvio.Common.Logging
{
    public interface IEnvironmentContextLogProvider
    {
        Dictionary<string, object> GetEnvironmentContext(ILog log);
    }
}
