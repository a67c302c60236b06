// Stand-in for Prism.Unity.Forms' UnityContainerExtension: Prism's container contracts over the served Unity container.
using System;
using System.Linq;
using Prism.Ioc;
using Prism.Navigation;
using Unity;
using Unity.Injection;
using Unity.Resolution;
using Xamarin.Forms;

namespace Prism.Unity
{
    public class UnityContainerExtension : IContainerProvider, IContainerRegistry
    {
        public UnityContainerExtension(IUnityContainer container) => Instance = container;

        public IUnityContainer Instance { get; }

        public IContainerRegistry Register(Type from, Type to)
        {
            Instance.RegisterType(from, to);
            return this;
        }

        public IContainerRegistry RegisterSingleton(Type from, Type to)
        {
            Instance.RegisterSingleton(from, to);
            return this;
        }

        public IContainerRegistry RegisterInstance(Type type, object instance)
        {
            Instance.RegisterInstance(type, instance);
            return this;
        }

        // A NavigationPage is built empty (its root comes from the next segment), not through its (Page root) constructor.
        public IContainerRegistry RegisterForNavigation(Type view, string name)
        {
            PageNavigationService.Pages[name] = view;
            if (typeof(NavigationPage).IsAssignableFrom(view) && view.GetConstructor(Type.EmptyTypes) != null)
                Instance.RegisterType(view, new InjectionConstructor());
            return this;
        }

        public object Resolve(Type type) => Instance.Resolve(type);

        public object Resolve(Type type, params (Type Type, object Instance)[] parameters) =>
            Instance.Resolve(type, parameters.Select(p => (ResolverOverride)new DependencyOverride(p.Type, p.Instance)).ToArray());
    }
}
