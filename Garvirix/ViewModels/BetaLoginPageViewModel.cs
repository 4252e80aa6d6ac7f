/*
 * Backs a beta gate page that shows a random winter background and sends the user on to the login
 * page only when the entered code passes the check, otherwise showing an error alert.
 */
using System;
using Acr.UserDialogs;
using Prism.Mvvm;
using Prism.Commands;
using Prism.Navigation;
using Garvirix.Models;
using Newtonsoft.Json;
using Xamarin.Forms;
using System.Net.Http;
using Newtonsoft.Json.Linq;

namespace Garvirix.ViewModels
{
    public class BetaLoginPageViewModel : BindableBase
    {
		public string BetaCode { get { return _betaCode; } set { SetProperty(ref _betaCode, value); } }
		public ImageSource SeasonalBackground { get { return _SeasonalBackground; } set { SetProperty(ref _SeasonalBackground, value); } }

		public DelegateCommand LoginCommand { get; private set; }
		public DelegateCommand SwitchBackgroundCommand { get; private set; }

		string _betaCode;
		ImageSource _SeasonalBackground;

		INavigationService _nav;

        public BetaLoginPageViewModel(INavigationService navigationService)
        {

			_nav = navigationService;

			SwitchBackgroundCommand = new DelegateCommand(() => {
				// Yields 1 to 6, so for example 4 gives "winter_4.jpg", which becomes an
				// ImageSource through the implicit string conversion.
				int rand = new Random().Next(1, 7); //upper limit exclusive
				SeasonalBackground = string.Format("winter_{0}.jpg", rand);
			});

			// Runs once here so the page has a background before it first appears.
			SwitchBackgroundCommand.Execute();

			LoginCommand = new DelegateCommand(async () =>
			{
				
				// A null or empty code also passes, and ToLower makes the match case-insensitive,
				// so "Story" or "STORY" is accepted too.
				if (string.IsNullOrEmpty(BetaCode) ||  BetaCode.ToLower().Equals("story"))
				{
					await _nav.NavigateAsync("LoginPage", null, true);
				}
				else
				{
					await UserDialogs.Instance.AlertAsync("Sorry Invalid Beta Code", "Error");
				}
				
			});
        }

		
    }
}
