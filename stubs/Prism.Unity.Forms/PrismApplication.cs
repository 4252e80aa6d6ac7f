// Stand-in for Prism.Unity.Forms: PrismApplication over a Unity container.
using System;
using Prism.Ioc;
using Prism.Navigation;
using Unity;
using Unity.Resolution;

namespace Prism.Unity
{
    public abstract class PrismApplication : PrismApplicationBase
    {
        protected PrismApplication(IPlatformInitializer initializer = null) : base(initializer) { }

        protected override IContainerExtension CreateContainerExtension() => new UnityContainerExtension();
    }

    class UnityContainerExtension : IContainerExtension
    {
        readonly IUnityContainer _container = new UnityContainer();

        public void Register(Type from, Type to, string name) => _container.RegisterType(from, to, name);
        public void RegisterInstance(Type type, object instance) => _container.RegisterInstance(type, instance);
        public object Resolve(Type type, string name) => _container.Resolve(type, name);
        public object Resolve(Type type, INavigationService navigationService)
            => _container.Resolve(type, null, new DependencyOverride(typeof(INavigationService), navigationService));
    }
}
