// Stand-in for Prism (Prism, Prism.Ioc): the application base that builds the container, registers pages and starts navigation.
using System;
using Prism.Ioc;
using Prism.Navigation;
using Xamarin.Forms;

namespace Prism
{
    public abstract class PrismApplicationBase : Application
    {
        internal IContainerExtension Container { get; private set; }

        // The app-level navigation service (no page of its own: it works from the page on screen).
        protected INavigationService NavigationService { get; set; }

        protected PrismApplicationBase(IPlatformInitializer initializer = null)
        {
            Container = CreateContainerExtension();
            initializer?.RegisterTypes(Container);
            RegisterTypes(Container);
            NavigationService = new PageNavigationService(null);
            ModalPopped += (s, e) => PageNavigationService.SystemPopped(e.Modal);
            OnInitialized();
        }

        protected abstract IContainerExtension CreateContainerExtension();
        protected abstract void RegisterTypes(IContainerRegistry containerRegistry);
        protected abstract void OnInitialized();
    }
}

namespace Prism.Ioc
{
    public interface IPlatformInitializer { void RegisterTypes(IContainerRegistry containerRegistry); }

    public interface IContainerRegistry { void Register(Type from, Type to, string name); void RegisterInstance(Type type, object instance); }

    public interface IContainerExtension : IContainerRegistry
    {
        object Resolve(Type type, string name);
        // builds type, giving every INavigationService dependency the supplied one
        object Resolve(Type type, INavigationService navigationService);
    }

    public static class IContainerRegistryExtensions
    {
        // pages are named registrations of object; the name defaults to the class name
        public static void RegisterForNavigation<TView>(this IContainerRegistry containerRegistry, string name = null) where TView : Page
            => containerRegistry.Register(typeof(object), typeof(TView), name ?? typeof(TView).Name);
        public static void RegisterInstance<TInterface>(this IContainerRegistry containerRegistry, TInterface instance)
            => containerRegistry.RegisterInstance(typeof(TInterface), instance);
    }
}
