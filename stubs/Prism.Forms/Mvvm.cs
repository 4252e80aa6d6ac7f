// Stand-in for Prism (Prism.Mvvm): BindableBase and ViewModelLocator with the Views -> ViewModels naming convention.
using System.Collections.Generic;
using System.ComponentModel;
using System.Runtime.CompilerServices;
using Prism.Navigation;
using Xamarin.Forms;

namespace Prism.Mvvm
{
    public abstract class BindableBase : INotifyPropertyChanged
    {
        public event PropertyChangedEventHandler PropertyChanged;

        protected virtual bool SetProperty<T>(ref T storage, T value, [CallerMemberName] string propertyName = null)
        {
            if (EqualityComparer<T>.Default.Equals(storage, value)) return false;
            storage = value;
            OnPropertyChanged(propertyName);
            return true;
        }

        protected virtual void OnPropertyChanged([CallerMemberName] string propertyName = null)
            => PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
    }

    public static class ViewModelLocator
    {
        public static readonly BindableProperty AutowireViewModelProperty = BindableProperty.CreateAttached(
            "AutowireViewModel", typeof(bool?), typeof(ViewModelLocator), null,
            propertyChanged: (b, o, n) => { if ((bool?)n == true) Autowire(b); });

        public static bool? GetAutowireViewModel(BindableObject bindable) => (bool?)bindable.GetValue(AutowireViewModelProperty);
        public static void SetAutowireViewModel(BindableObject bindable, bool? value) => bindable.SetValue(AutowireViewModelProperty, value);

        // Garvirix.Views.XPage -> Garvirix.ViewModels.XPageViewModel (same assembly), built by the container
        // with a navigation service bound to this page.
        static void Autowire(BindableObject view)
        {
            var app = Application.Current as PrismApplicationBase;
            var name = view.GetType().FullName.Replace(".Views.", ".ViewModels.");
            var vmType = view.GetType().Assembly.GetType(name + (name.EndsWith("View") ? "Model" : "ViewModel"));
            // Outside a PrismApplicationBase app this stub leaves BindingContext unset, unlike
            // Prism, whose locator falls back to building the view model with
            // Activator.CreateInstance.
            if (vmType == null || app == null) return;
            view.BindingContext = app.Container.Resolve(vmType, new PageNavigationService(view as Page));
        }
    }
}
