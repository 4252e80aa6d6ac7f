/*
 * Shows one picture with its comments and lets the user add a comment. The picture arrives as the
 * "picture" navigation parameter. Its image load and the comment fetch from images/details then
 * run on the UI thread. PostCommand shows a new comment locally before posting it, then counts it
 * on the picture and saves the picture through PictureProvider. CloseCommand goes back and hands
 * the picture to the previous page as "refreshPicture".
 */
using System;
using System.Collections.Generic;
using Prism;
using Prism.Commands;
using Prism.Mvvm;
using Prism.Navigation;
using Garvirix.Models;
using Acr.UserDialogs;
using System.Collections.ObjectModel;
using System.Net.Http;
using Newtonsoft.Json;
using System.Net.Http.Headers;
using System.Threading.Tasks;
using Xamarin.Forms;
using Plugin.Settings;
using Newtonsoft.Json.Linq;
using System.Linq;

namespace Garvirix.ViewModels
{
    public class PictureDetailsPageViewModel : BaseVM, INavigationAware, INavigatedAware, INavigatingAware
    {
        public Picture Picture { get { return _picture; } set { SetProperty(ref _picture, value); } }
        public ObservableCollection<Comment> Comments { get { return _comments; } set { SetProperty(ref _comments, value); } }
        public string Text { get { return _text; } set { SetProperty(ref _text, value); } }
        public bool NoComments { get { return _NoComments; } set { SetProperty(ref _NoComments, value); } }

        public DelegateCommand CloseCommand { get; private set; }
        public DelegateCommand PostCommand { get; private set; }

        Picture _picture;
        ObservableCollection<Comment> _comments;
        string _text;

        /// <summary>
        /// Starts true, so the empty state shows until refresh finds comments.
        /// </summary>
        private bool _NoComments = true;

        public PictureDetailsPageViewModel(INavigationService navigationService) : base(navigationService)
        {
            Picture = null;
            Comments = new ObservableCollection<Comment>();

            // Any exception from going back is swallowed.
            CloseCommand = new DelegateCommand(async () =>
            {
                try
                {
                    if (navigationService != null)
                    {
                        NavigationParameters param = new NavigationParameters();
                        // Passes back the same Picture, including any CommentCount raised by
                        // PostCommand.
                        param.Add("refreshPicture", Picture);
                        await navigationService.GoBackAsync(param);
                    }
                }
                catch(Exception)
                {

                }
            });

            PostCommand = new DelegateCommand(async () =>
            {
                if (string.IsNullOrEmpty(Text))
                    return;

                var user = await UserProvider.GetCurrentUser();

                // The comment is added before the server post so it shows at once. It is built
                // from the stored current user, and CreatedAt is local time.
                Comments.Add(new Comment()
                {
                    FirstName = user.FirstName,
                    LastName = user.LastName,
                    CreatedAt = DateTime.Now,
                    Text = this.Text,
                    Image = user.Image,
                });

                NoComments = false;
                // Sent with this view model as sender, so a subscriber to "ForceListToBottom" can
                // scroll to the new comment.
                MessagingCenter.Send(this, "ForceListToBottom");

                await NetworkProvider.Post("comments/add", new
                {
                    ImageId = Picture.Id,
                    Text = this.Text
                });

                // Raised whatever the post returned, then saved through PictureProvider.
                Picture.CommentCount += 1;

                await PictureProvider.UpdatePicture(Picture);

                // Cleared last, because the post above still reads Text.
                Text = string.Empty;
            });
        }

        #region INavigated
        public void OnNavigatedFrom(NavigationParameters parameters)
        {
            App.HideMenu();
        }

        public void OnNavigatedTo(NavigationParameters parameters)
        {
        }

        public void OnNavigatingTo(NavigationParameters parameters)
        {
            Picture = (Picture)parameters["picture"];

            // Image and comment loading are queued on the UI thread, which the bound Comments and
            // NoComments need, and are not awaited.
            Device.BeginInvokeOnMainThread(async () =>
            {
                await Picture.LoadWebImageAsync();
                await refresh();
            });
        }

        async Task refresh()
        {
            JObject p = await NetworkProvider.Post<JObject>("images/details", new { ImageId = Picture.Id });

            // Expects the response object to hold a "comments" array.
            var list = JsonConvert.DeserializeObject<List<Comment>>(p["comments"].ToString());

            // Sorted ascending by CreatedAt, so the oldest comment is first and the newest sits at
            // the bottom.
            list.Sort((Comment x, Comment y) => { return x.CreatedAt.CompareTo(y.CreatedAt); });

            NoComments = !list.Any();

            // Replaces the whole collection, so comments added locally by PostCommand are replaced
            // by the server's list.
            Comments = new ObservableCollection<Comment>(list);
        }
        #endregion
    }
}
