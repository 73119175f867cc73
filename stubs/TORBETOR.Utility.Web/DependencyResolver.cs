// Stand-in for the TORBETOR.Utility.Web library (not to be had here): the Web API dependency
// resolver over a Unity container.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Web.Http.Dependencies;
using Unity;

namespace TORBETOR.Utility.Web
{
    /// <summary>
    /// Resolves controllers and their dependencies from the container. Interfaces and abstract
    /// types that the container does not hold give null, so that Web API uses its own services.
    /// A scope is a child container, disposed with the scope; the container given here is not
    /// disposed by this resolver.
    /// </summary>
    public class DependencyResolver : IDependencyResolver
    {
        private readonly IUnityContainer _container;
        private readonly bool _ownsContainer;

        public DependencyResolver(IUnityContainer container) : this(container, false)
        {
        }

        private DependencyResolver(IUnityContainer container, bool ownsContainer)
        {
            _container = container;
            _ownsContainer = ownsContainer;
        }

        public object GetService(Type serviceType)
        {
            if (!_container.IsRegistered(serviceType) && (serviceType.IsInterface || serviceType.IsAbstract || serviceType.IsGenericTypeDefinition))
            {
                return null;
            }

            return _container.Resolve(serviceType);
        }

        public IEnumerable<object> GetServices(Type serviceType)
        {
            return _container.IsRegistered(serviceType) ? _container.ResolveAll(serviceType).ToList() : Enumerable.Empty<object>();
        }

        public IDependencyScope BeginScope()
        {
            return new DependencyResolver(_container.CreateChildContainer(), true);
        }

        public void Dispose()
        {
            if (_ownsContainer)
            {
                _container.Dispose();
            }
        }
    }
}
