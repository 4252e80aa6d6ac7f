/*
 * Xamarin.Forms page that adds the app menu items when built and on each appearance, passes
 * long-pressed albums to its view model, and stores its width in a shared App field.
 */
using System.Reactive;
using System.Reactive.Concurrency;
using System.Reactive.Linq;

using Xamarin.Forms;
using Garvirix.ViewModels;
using Garvirix.Models;
using Garvirix.Controls;
using MR.Gestures;

namespace Garvirix.Views
{
	public partial class AlbumListPage : ContentPage
	{
		public AlbumListPage()
		{
			InitializeComponent();

			App.AddMenuItems(this);
		}


		protected override void OnAppearing()
		{
			base.OnAppearing();

			App.AddMenuItems(this);
		}

		protected override void OnDisappearing()
		{
			base.OnDisappearing();
		}

		async void Grid_LongPressing(object sender, LongPressEventArgs e)
		{
			// The "as" cast turns a non-Album parameter into null, which is passed on.
			Album album = e.Sender.LongPressingCommandParameter as Album;
			var viewModel = this.BindingContext as AlbumListPageViewModel;
			viewModel.OnLongPressClicked(album);
		}


		protected override void OnSizeAllocated (double width, double height)
		{
			base.OnSizeAllocated (width, height);

			// Overwritten on every size allocation; height is not kept.
			App.screenWidth = width;

		}
	}
}
