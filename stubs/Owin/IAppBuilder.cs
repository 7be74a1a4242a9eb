// Stand-in for the Owin package (Owin.dll, the OWIN start-up interface), which NuGet does not serve.
using System.Collections.Generic;

namespace Owin
{
    public interface IAppBuilder
    {
        IDictionary<string, object> Properties { get; }

        /// <summary>Adds a middleware type; it is created with the next middleware followed by args.</summary>
        IAppBuilder Use(object middleware, params object[] args);
    }
}
