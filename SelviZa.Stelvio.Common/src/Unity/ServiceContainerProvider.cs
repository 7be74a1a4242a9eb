/*
 * Adapts an IServiceProvider to IContainerProvider, resolving a type by asking the provider for it
 * and casting the answer.
 */
using System;
using System.Diagnostics.CodeAnalysis;
using SelviZa.Stelvio.Core.Module;

namespace SelviZa.Stelvio.Common.Unity
{
    [ExcludeFromCodeCoverage]
    public class ServiceContainerProvider : IContainerProvider
    {
        public ServiceContainerProvider(IServiceProvider container)
        {
            Container = container ?? throw new ArgumentNullException("container");
        }

        public T Resolve<T>()
        {
            // The cast throws if the provider returns an object that is not a T.
            return (T) Container.GetService(typeof(T));
        }

        private IServiceProvider Container { get; }
    }
}
