/*
 * Backs a placeholder page whose one command navigates to the absolute URI "/Nav/HomePage", which
 * resets the navigation stack rather than going back.
 */
using System;
using Prism.Commands;
using Prism.Mvvm;
using Prism.Navigation;
using Prism.Services;
using Xamarin.Forms;

namespace Garvirix.ViewModels
{
    public class UnderConstructionPageViewModel : BindableBase
    {
		public DelegateCommand GoBackCommand { get; set; }

        public UnderConstructionPageViewModel(INavigationService navigationService)
        {
			GoBackCommand = new DelegateCommand(async () => {
				await navigationService.NavigateAsync("/Nav/HomePage");
			});
        }
    }
}
