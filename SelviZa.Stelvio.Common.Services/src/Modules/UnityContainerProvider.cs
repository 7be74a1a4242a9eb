/*
 * Adapts a Unity container to IContainerProvider by forwarding each generic Resolve call to it.
 */
using SelviZa.Stelvio.Core.Module;
using System;
using System.Diagnostics.CodeAnalysis;
using Unity;

namespace SelviZa.Stelvio.Common.Services.Modules
{
    [ExcludeFromCodeCoverage]
    public class UnityContainerProvider : IContainerProvider
    {
        private readonly IUnityContainer _container;

        public UnityContainerProvider(IUnityContainer container)
        {
            _container = container ?? throw new ArgumentNullException(nameof(container));
        }

        /// <summary>
        /// Resolves T's unnamed registration, using whatever lifetime that registration declares.
        /// </summary>
        public T Resolve<T>() => _container.Resolve<T>();
    }
}
