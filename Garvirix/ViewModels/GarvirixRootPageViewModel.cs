/*
 * Root page view model whose single command navigates, without animation, to whatever URI string
 * the view passes as its parameter.
 */
using Prism.Commands;
using Prism.Mvvm;
using Prism.Navigation;

namespace Garvirix.ViewModels
{
    public class GarvirixRootPageViewModel : BindableBase
    {
        INavigationService _navigation;

        public DelegateCommand<string> NavigateCommand { get; private set; }

        public GarvirixRootPageViewModel(INavigationService navigationService)
        {
            _navigation = navigationService;
            // The command parameter is used directly as the navigation URI.
            NavigateCommand = new DelegateCommand<string>(Navigate);
        }

        private void Navigate(string uri)
        {
            _navigation.NavigateAsync(uri, animated: false);
        }

    }
}
