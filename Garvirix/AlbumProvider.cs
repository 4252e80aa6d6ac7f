/*
 * Keeps the user's albums in the Akavache UserAccount cache and brings them in line with the
 * server. Sync methods read the "LastAlbumSynchro" date and post it to "albums/since". They merge
 * the returned albums into the cache, then hand the same date to PictureProvider.Synchronize. Each
 * album is stored under its Id string, so every read, save and delete here meets on that key. The
 * "LastUserId" and "LastAlbumSynchro" keys share the same cache.
 */
using System;
using System.Collections.Generic;
using Garvirix.Models;
using System.Threading.Tasks;
using System.Reactive.Linq;
using Akavache;
using System.Linq;
using Newtonsoft.Json.Linq;
using System.Collections.ObjectModel;

namespace Garvirix
{
    public class AlbumProvider
    {

        /// <summary>
        /// The current user is awaited but not used; it is only fetched before the cache is read.
        /// Albums come back oldest first, by DateCreated.
        /// </summary>
        public static async Task<List<Album>> GetAllAlbums()
        {
            await UserProvider.GetCurrentUser();
            var albumCache = await BlobCache.UserAccount.GetAllObjects<Album>();
            var albumList = albumCache.ToList();
            albumList.Sort(delegate (Album x, Album y)
            {
                return DateTime.Compare(x.DateCreated, y.DateCreated);
            });
            return albumList;
        }

        /// <summary>
        /// Returns the first album, in date order, whose PictureIds holds Id, or null if no album
        /// does.
        /// </summary>
        public static async Task<Album> GetAlbumByPictureId(Guid Id)
        {
            var albums = await GetAllAlbums();
            return albums.FirstOrDefault(a => a.PictureIds.Contains(Id));
        }

		public static async Task<List<Album>> GetNonCollaborativeAlbums() {
			await UserProvider.GetCurrentUser();
			var albumCache = await BlobCache.UserAccount.GetAllObjects<Album>();
			var albumList = albumCache.Where(arg => !arg.IsCollaborative).ToList();


			albumList.Sort(delegate(Album x, Album y) {
				return DateTime.Compare(x.DateCreated, y.DateCreated);
			});
			return albumList;
		}
		
		public static async Task<List<Album>> GetCollaborativeAlbums()
        {
            await UserProvider.GetCurrentUser();
            var albumCache = await BlobCache.UserAccount.GetAllObjects<Album>();
            var albumList = albumCache.Where(arg => arg.IsCollaborative).ToList();
            albumList.Sort(delegate (Album x, Album y)
            {
                return DateTime.Compare(x.DateCreated, y.DateCreated);
            });
            return albumList;
        }

        /// <summary>
        /// If no user was stored, the Catch turns the missing key into "empty". In that case, or
        /// when a different user signs in, every cached Album and Picture is invalidated. Then both
        /// sync dates are reset to 1970-01-01, so the next NewSynchronize asks the server for
        /// everything.
        /// </summary>
        public static async Task<bool> resetLastSync()
        {
            var user = await UserProvider.GetCurrentUser();
            var lastId = await BlobCache.UserAccount.GetObject<string>("LastUserId").Catch(Observable.Return("empty"));
            if (lastId.Equals("empty") || !user.Id.ToString().Equals(lastId))
            {
                await BlobCache.UserAccount.InvalidateAllObjects<Album>();
                await BlobCache.UserAccount.InvalidateAllObjects<Picture>();
            }
            await BlobCache.UserAccount.InsertObject("LastUserId", user.Id.ToString());
            await BlobCache.UserAccount.InsertObject("LastAlbumSynchro", new DateTime(1970, 1, 1));
            await BlobCache.UserAccount.InsertObject("LastFavoriteSynchro", new DateTime(1970, 1, 1));
            lastUpdate = new DateTime(1970, 1, 1);
            return true;
        }

        /// <summary>
        /// A plain static flag, not a lock: a second call during a run returns true at once and
        /// does not wait for the first.
        /// </summary>
        private static bool IsSynchronizing = false;
        private static DateTime lastUpdate = new DateTime(1970, 1, 1);

        /// <summary>
        /// The date PictureProvider.Synchronize returns is stored only after both steps succeed.
        /// Any exception is swallowed, so a failed run keeps the old date and the next run retries
        /// from it. The method still returns true.
        /// </summary>
        public static async Task<bool> NewSynchronize()
        {
            if (IsSynchronizing)
                return true;
            IsSynchronizing = true;
            try
            {
                var syncDate = await BlobCache.UserAccount.GetOrFetchObject("LastAlbumSynchro", async () => new DateTime(1970, 1, 1));
                await SyncAlbums(syncDate);
                var currentDateTime = await PictureProvider.Synchronize(syncDate);
                await BlobCache.UserAccount.InsertObject("LastAlbumSynchro", currentDateTime);
            }
            catch (Exception ex) { }
            lastUpdate = DateTime.Now;
            IsSynchronizing = false;
            return true;
        }

        /// <summary>
        /// With refresh true the date stays 1970-01-01, so the server resends everything for the
        /// album. This path neither checks IsSynchronizing nor stores a new LastAlbumSynchro.
        /// </summary>
        public static async Task<bool> AlbumRefresh(string albumid, bool refresh = false)
        {
            var syncDate = new DateTime(1970, 1, 1);
            if (!refresh)
            {
                try
                {
                    syncDate = await BlobCache.UserAccount.GetOrFetchObject("LastAlbumSynchro", async () => new DateTime(1970, 1, 1));
                }
                catch (Exception ex) { }
            }
            await SyncAlbums(syncDate, albumid);
            await PictureProvider.Synchronize(syncDate);
            return true;
        }

        /// <summary>
        /// Merge rules: an unknown album that is not deleted is cached with an empty PictureIds
        /// list. A known album gets only Title and IsCollaborative, so its local picture list and
        /// cover are kept. A known deleted album is removed locally only. An unknown deleted album
        /// is ignored.
        /// </summary>
        public static async Task SyncAlbums(
            DateTime sinceDate, string albumid = null)
        {
            var cachedAlbums = (await BlobCache.UserAccount.GetAllObjects<Album>()).ToList();
            var albums = await NetworkProvider.Post<List<Album>>("albums/since", new
            {
                sinceDate,
                albumid,
            });

            foreach (var album in albums)
            {
                // When albumid is given, any other albums the server sends back are skipped, so
                // only that one is merged.
                if (!string.IsNullOrEmpty(albumid) && !albumid.Equals(album.Id.ToString()))
                    continue;
                var cachedAlbum = cachedAlbums.FirstOrDefault(obj => obj.Id == album.Id);
                if (cachedAlbum == null)
                {
                    if (!album.IsDeleted)
                    {
                        album.PictureIds = new List<Guid>();
                        await SaveAlbum(album);
                    }
                }
                else
                {
                    if (!album.IsDeleted)
                    {
                        cachedAlbum.Title = album.Title;
                        cachedAlbum.IsCollaborative = album.IsCollaborative; //Update for Collaboration
                        await SaveAlbum(cachedAlbum);
                    }
                    else if (album.IsDeleted)
                    {
                            await DeleteAlbum(album, false);
                    }
                }
            }
        }

        /// <summary>
        /// Removes the cached album locally only if the current user did not create it. A missing
        /// key makes GetObject throw, and that is caught, so an unknown id does nothing.
        /// </summary>
        public static async Task RemoveIfFound(string AlbumId)
        {
            try
            {
                var album = await BlobCache.UserAccount.GetObject<Album>(AlbumId);
                if ((album != null) && (!album.CreatorId.Equals((await UserProvider.GetCurrentUser()).Id)))
                    await DeleteAlbum(album, false);
            }
            catch (Exception ex)
            {
            }
        }

        /// <summary>
        /// Stricter than RemoveIfFound: the album must also not be owned by the user (IsOwner)
        /// before it is removed locally.
        /// </summary>
        public static async Task RemoveIfFoundAndNotOwner(string AlbumId)
        {
            var user = await UserProvider.GetCurrentUser();
            try
            {
                var album = await BlobCache.UserAccount.GetObject<Album>(AlbumId);
                if ((album != null) && (!album.IsOwner(user.Id)) && (!album.CreatorId.Equals((await UserProvider.GetCurrentUser()).Id)))
                    await DeleteAlbum(album, false);
            }
            catch (Exception ex)
            {
            }
        }

        /// <summary>
        /// Builds an album from the server's details JSON: Title from "name", plus one remote
        /// Picture per "images" entry, with its id and audio URL. Id and DateCreated are not set
        /// and the result is not cached. A malformed imageId makes Guid.Parse throw, and that is
        /// not caught here.
        /// </summary>
        public static async Task<Album> FetchAlbum(string id)
        {
            
            var albumRes = await NetworkProvider.Get<JObject>(string.Format("Albums/details/{0}", id));
            if (albumRes == null)
                return null;
            var album = new Album { Title = (string)albumRes["name"], PictureIds = new List<Guid>(), Pictures = new ObservableCollection<Picture>() };

            foreach (var data in albumRes["images"])
            {
                var imageId = Guid.Parse((string)data["imageId"]);
                album.PictureIds.Add(imageId);
                album.Pictures.Add(new Picture
                {
                    Id = imageId,
                    IsLocal = false,
                    AudioStreamUrl = (string)data["audio"]
                });
            }
            return album;
        }

        /// <summary>
        /// The Id is made on the client, so the server and the cache use the same key. The album is
        /// cached after the Post whatever that call returns.
        /// </summary>
        public static async Task<Album> MakeAlbum(string title, bool collaborative)
        {
            var user = await UserProvider.GetCurrentUser();
            var album = new Album
            {
                DateCreated = DateTime.Now,
                Id = Guid.NewGuid(),
                PictureIds = new List<Guid>(),
                Title = title,
                IsCollaborative = collaborative,
                CreatorId = user.Id
            };

            await NetworkProvider.Post("Albums/create", album);
            await SaveAlbum(album);
            return album;
        }

        /// <summary>
        /// The server is updated first. If the album is not cached, GetObject throws after the
        /// server change has been made.
        /// </summary>
        public static async Task<Album> SetCoverPhoto(Guid AlbumId, Guid CoverPhotoId)
        {
            await NetworkProvider.Post(string.Concat("Albums/", AlbumId), new { CoverPhotoId = CoverPhotoId.ToString() });
            var album = await BlobCache.UserAccount.GetObject<Album>(AlbumId.ToString());
            album.CoverPhotoId = CoverPhotoId.ToString();
            await SaveAlbum(album);
            return album;
        }

        public static async Task SaveAlbum(Album album)
        {
            await BlobCache.UserAccount.InsertObject(album.Id.ToString(), album);
        }

        /// <summary>
        /// Pictures is replaced with an empty collection, so callers must fill it themselves. Null
        /// means the id is not cached or the read failed.
        /// </summary>
        public static async Task<Album> GetAlbum(string id)
        {
            try
            {
                var cachedAlbum = await BlobCache.UserAccount.GetObject<Album>(id);
                cachedAlbum.Pictures = new ObservableCollection<Picture>();
                return cachedAlbum;
            }
            catch (Exception ex)
            {
                return null;
            }
        }

        /// <summary>
        /// List.Remove drops only the first matching id. An album that is not cached is ignored.
        /// </summary>
        public static async Task DeletePictureFromAlbum(Guid albumId, Guid imageId)
        {
            try
            {
                var album = await BlobCache.UserAccount.GetObject<Album>(albumId.ToString());
                if (album != null)
                {
                    album.PictureIds.Remove(imageId);
                    await SaveAlbum(album);
                }
            }
            catch (Exception ex)
            {
            }
        }

        /// <summary>
        /// The local copy and its pictures are dropped only when the server confirms leaving.
        /// </summary>
        public static async Task<bool> LeaveAlbum(Album album)
        {
            var success = await NetworkProvider.Get("collaborators/leaveAlbum/" + album.Id);
            if(success)
            {
                await AlbumProvider.DeleteAlbum(album, false);
            }
            return success;
        }


        /// <summary>
        /// With serverUpdate false the server is not touched. Each of the album's pictures is
        /// deleted locally; a picture that fails is skipped so the rest still go. Only then is the
        /// album key invalidated. Any other failure returns false.
        /// </summary>
        public static async Task<bool> DeleteAlbum(Album album, bool serverUpdate)
        {
            try
            {
                if (serverUpdate)
                    if (!await NetworkProvider.Delete("albums/" + album.Id))
                        return false;
                var pictures = await PictureProvider.GetPicturesForAlbum(album);
                if ((pictures != null) && (pictures.Count() > 0))
                {
                    pictures = await PictureProvider.GetPicturesForAlbum(album);
                    foreach (var picture in pictures)
                    {
                        try
                        {
                            await PictureProvider.DeletePicture(picture.Id, false);
                        }
                        catch (Exception ex) { } //Delete Picture only locally, let server manage.
                    }
                }
                await BlobCache.UserAccount.Invalidate(album.Id.ToString());
                return true;
            }
            catch (Exception ex)
            {
                return false;
            }
        }

        public static async Task AddPictureToAlbum(string albumId, Picture picture, bool shouldUpload = true)
        {
            var album = await BlobCache.UserAccount.GetObject<Album>(albumId);
            if (album != null)
            {
                // Find returns default(Guid), which is Guid.Empty, when the id is missing.
                // Comparing its string to Guid.Empty's string therefore means "not yet in the
                // album", which keeps ids from being added twice.
                var pid = (album.PictureIds.Find(obj => obj.Equals(picture.Id))).ToString();
                if (Guid.Empty.ToString().Equals(pid))
                {
                    album.PictureIds.Add(picture.Id);
                    await SaveAlbum(album);
                    // The upload is started with Task.Run and not awaited, so this method returns
                    // before the image is queued. Errors from the queue do not reach the caller.
                    if (shouldUpload)
                        Task.Run(async () => await UploadQueueService.QueueImage(album, picture, true));
                }
            }
        }

        /// <summary>
        /// Writes under the same key as SaveAlbum, but swallows any exception instead of passing it
        /// on.
        /// </summary>
        public static async Task UpdateAlbum(Album album)
        {
            try
            {
                await BlobCache.UserAccount.InsertObject(album.Id.ToString(), album);
            }
            catch (Exception ex)
            {
            }
        }
    }
}
