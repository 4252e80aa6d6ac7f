/*
 * Shows an album's pictures in a grid, adds the app's menu items at construction and on every
 * appearance, and passes any long-pressed picture to the page's view model.
 */
using System;
using Xamarin.Forms;
using Prism.Navigation;
using MR.Gestures;
using Garvirix.ViewModels;

namespace Garvirix.Views
{
    public partial class AlbumPictureGridPage : ContentPage, IDestructible
    {
        public AlbumPictureGridPage()
        {
            InitializeComponent();

			App.AddMenuItems(this);
        }

        protected override void OnAppearing()
        {
            base.OnAppearing();
            // Runs on each appearance as well as once in the constructor.
            App.AddMenuItems(this);
        }

        private async void Grid_LongPressing(object sender, LongPressEventArgs e)
        {
            // The result is null when the pressed item's parameter is not a Picture, and that null
            // still reaches the view model.
            var picture = e.Sender.LongPressingCommandParameter as Garvirix.Models.Picture;

            // This cast throws if the BindingContext is not an AlbumPictureGridPageViewModel.
            await ((AlbumPictureGridPageViewModel)BindingContext).OnLongPressClicked(picture);
        }

        public void Destroy()
        { }
    }
}
