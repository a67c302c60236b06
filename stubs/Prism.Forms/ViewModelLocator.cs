// Stand-in for Prism.Forms' Prism.Mvvm.ViewModelLocator: AutowireViewModel gives a view its view model from the container.
using System;
using System.Collections.Generic;
using Prism.Navigation;
using Xamarin.Forms;

namespace Prism.Mvvm
{
    public static class ViewModelLocator
    {
        public static readonly BindableProperty AutowireViewModelProperty =
            BindableProperty.CreateAttached("AutowireViewModel", typeof(bool?), typeof(ViewModelLocator), null,
                propertyChanged: (view, oldValue, newValue) => { if ((bool?)newValue == true) Autowire(view); });

        // View type -> view model type, from RegisterForNavigation<TView, TViewModel>.
        internal static readonly Dictionary<Type, Type> ViewModels = new Dictionary<Type, Type>();

        public static bool? GetAutowireViewModel(BindableObject bindable) => (bool?)bindable.GetValue(AutowireViewModelProperty);

        public static void SetAutowireViewModel(BindableObject bindable, bool? value) => bindable.SetValue(AutowireViewModelProperty, value);

        // The registered view model, else Foo.Views.XPage -> Foo.ViewModels.XPageViewModel (XView -> XViewModel);
        // resolved with an INavigationService that navigates from this view's page. No view model: the context stays.
        private static void Autowire(BindableObject view)
        {
            var viewType = view.GetType();
            if (!ViewModels.TryGetValue(viewType, out var vmType))
            {
                var name = viewType.FullName.Replace(".Views.", ".ViewModels.");
                vmType = viewType.Assembly.GetType(name + (name.EndsWith("View") ? "Model" : "ViewModel"));
            }
            if (vmType == null || PageNavigationService.Container == null) return;
            view.BindingContext = PageNavigationService.Container.Resolve(vmType,
                (typeof(INavigationService), new PageNavigationService(view as Element)));
        }
    }
}
