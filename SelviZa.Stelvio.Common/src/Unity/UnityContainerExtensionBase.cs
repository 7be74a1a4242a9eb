/*
 * Base for Unity container extensions; it gives subclasses a helper that creates a fresh
 * container-controlled, singleton-style lifetime manager.
 */
using Unity.Extension;
using Unity.Lifetime;
using System.Diagnostics.CodeAnalysis;

namespace SelviZa.Stelvio.Common.Unity
{
    [ExcludeFromCodeCoverage]
    public abstract class UnityContainerExtensionBase : UnityContainerExtension
    {
        protected ContainerControlledLifetimeManager ContainerControlledLifetime()
        {
            return new ContainerControlledLifetimeManager();
        }
    }
}
