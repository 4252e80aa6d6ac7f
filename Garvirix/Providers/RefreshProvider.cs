using Acr.UserDialogs;
using Newtonsoft.Json;
using Prism.Common;
using Garvirix.Helpers;
using Garvirix.Models;
using Garvirix.Services;
using Garvirix.ViewModels;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Xamarin.Forms;

namespace Garvirix.Providers
{
    /// <summary>
    /// Static state shared by the invite poller, the invite prompts and full refreshes; every
    /// member is static, so instances carry nothing.
    /// </summary>
    public class RefreshProvider
    {
        public static List<Invite> MyInvitations = new List<Invite>();
        public static bool IsRefreshing = false;
        public static bool IsRequesting = false;
        public static object LockObject = new object();
        public static User currentUser = new User();

        public RefreshProvider()
        {
        }

        public static void startMonitor()
        {
            // Polls once a second for as long as App.Active holds; invitations left pending while
            // no prompt is running raise "NewInvite" again each tick.
            Task.Run(async () => { while (App.Active) 
               {
                    await Task.Delay(1000);
                    if (MyInvitations.Count() > 0 && !IsRequesting)
                    {
                        NetworkProvider.RequestBin(d => d($"startMonitor Count {MyInvitations?.Count()}"));
                        MessagingCenter.Send<object, Guid>(App.Messaging, "NewInvite", Guid.NewGuid());
                    }
                }
            });
        }

        public void stopMonitor()
        {
        }

        public static async Task RefreshInvites()
        {
            if (string.IsNullOrEmpty(Settings.Token)) return;

            var invites = await NetworkProvider.Get<List<Invite>>("collaborators/myInvitations?all=yes");
            // The list is rebuilt from the server on every call, so an invitation the server no
            // longer reports as "invited" drops out. It is shared with the prompts and the
            // monitor, so it changes only under its lock.
            lock (MyInvitations)
            {
                MyInvitations.Clear();
                foreach (var invite in invites.Where(a => a.Status.Equals("invited")))
                {
                        MyInvitations.Add(invite);
                }
            }

            // A "deleted" invite means the owner removed the album; a local copy is removed only
            // when the user is not the owner, and listeners are told to refresh it.
            foreach (var invite in invites.Where(a => a.Status.Equals("deleted")))
            {
                await AlbumProvider.RemoveIfFoundAndNotOwner(invite.AlbumId);
                MessagingCenter.Send<object, Guid>(App.Messaging, "UpdatedAlbum", Guid.Parse(invite.AlbumId));
            }
            NetworkProvider.RequestBin(d => d($"RefreshInvites MyInvitations {invites?.Count()}"));

            if (MyInvitations.Count() > 0 && App.Active)
            {
                // The prompts show dialogs, so they start on the UI thread; the returned task is
                // not awaited.
                Xamarin.Forms.Device.BeginInvokeOnMainThread(() =>
                 {
                    RequestInvitations();
                 });
            }
        }

        public static async Task RequestInvitations()
        {
            NetworkProvider.RequestBin(d => d($"RequestInvitations {IsRequesting}"));
            // The unlocked check is a quick exit; the check inside the lock stops two callers from
            // both setting IsRequesting.
            if (IsRequesting || MyInvitations is null || MyInvitations.Count == 0) return;
            lock (LockObject)
            {
                if (IsRequesting) return;
                IsRequesting = true;
            }

            List<Guid> accepted = new List<Guid>();
            List<Guid> declined = new List<Guid>();
            List<Guid> answered = new List<Guid>();
            // A snapshot: RefreshInvites may rebuild MyInvitations while a dialog is open.
            List<Invite> pending;
            lock (MyInvitations) pending = MyInvitations.Where(a => a.Status.Equals("invited")).ToList();
            try
            {
                foreach (var invite in pending)
                {
                    // Dismissing the confirm counts as Decline, so every shown invite is answered one
                    // way or the other.
                    if (await UserDialogs.Instance.ConfirmAsync($"{invite.FullName} Shared Album \"{invite.AlbumName}\"", "Invite", "Accept", "Decline"))
                    {
                        await NetworkProvider.Get($"collaborators/accept/{invite.Id}");
                        accepted.Add(Guid.Parse(invite.AlbumId));
                    }
                    else
                    {
                        await NetworkProvider.Get($"collaborators/decline/{invite.Id}");
                        declined.Add(Guid.Parse(invite.AlbumId));
                    }
                    answered.Add(invite.Id);
                }
                // The loading overlay appears only when albums will be fetched; HideLoading runs
                // either way.
                if (accepted.Count > 0)
                {
                    UserDialogs.Instance.ShowLoading("Loading Albums");
                }
                foreach (var id in accepted)
                {
                    await RefreshAlbum(id, true);
                    MessagingCenter.Send<object, Guid>(App.Messaging, "UpdatedAlbum", id);
                }
            }
            finally
            {
                // Also when a call or dialog above throws, so the overlay goes and later invitations
                // are still prompted.
                UserDialogs.Instance.HideLoading();
                IsRequesting = false;
                // The answered invites are dropped so the monitor loop stops raising "NewInvite" for
                // them; one that arrived during a dialog stays and is offered next.
                lock (MyInvitations) MyInvitations.RemoveAll(a => answered.Contains(a.Id));
            }
        }

        public static async Task RefreshAll()
        {
            if (string.IsNullOrEmpty(Settings.Token)) return;

            // Only one full refresh runs at a time; a second call returns at once instead of
            // waiting.
            lock (LockObject)
            {
                if (IsRefreshing) return;
                IsRefreshing = true;
            }

            try
            {
                await RefreshInvites();
                await AlbumProvider.NewSynchronize();
                await FavoritesProvider.Synchronize();
            }
            finally
            {
                // The flag is released before thumbnail preloading, also when a step above throws,
                // so a new refresh can start while thumbnails are still loading.
                IsRefreshing = false;
            }
            // A first pass returns a count; the second pass, with true, runs only when that count
            // is above zero.
            if (await PictureProvider.PreloadThumbs(false, default(Guid)) > 0)
                await PictureProvider.PreloadThumbs(true, default(Guid));
        }

        public static async Task RefreshAlbum(Guid albumId, bool refresh = false)
        {
            await AlbumProvider.AlbumRefresh(albumId.ToString(), refresh);
            if (await PictureProvider.PreloadThumbs(false, albumId) > 0)
                await PictureProvider.PreloadThumbs(true, albumId);
        }
    }
}
