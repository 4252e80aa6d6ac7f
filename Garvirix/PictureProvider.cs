/*
 * Keeps picture records and their image bytes in the Akavache UserAccount cache and keeps them in
 * step with a server. Each picture record is stored under its Guid string. Its image bytes live in
 * separate PictureSource entries keyed Raw_, Thumb_ or Web_ plus the Guid in N form. Synchronize
 * pulls server changes through NetworkProvider, merges them into cached records and album
 * membership via AlbumProvider, then messages each touched album. The two preload methods scan
 * non-deleted albums for missing Thumb_ or Web_ entries and can fill them, and both share the
 * Preloading flag.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reactive.Linq;
using System.Threading.Tasks;
using Plugin.Media.Abstractions;
using Akavache;
using Newtonsoft.Json;
using System.Net.Http;
using Newtonsoft.Json.Linq;
using Xamarin.Forms;

namespace Garvirix
{
    public class PictureProvider
    {
        /// <summary>
        /// Resolves ids in album order through GetPicture and drops those flagged deleted. Any
        /// exception, including a null album or PictureIds, ends the loop and returns only the
        /// pictures collected so far.
        /// </summary>
        public static async Task<List<Garvirix.Models.Picture>> GetPicturesForAlbum(Models.Album album)
        {
            var thesePics = new List<Garvirix.Models.Picture>();

            try
            {
                foreach (var picid in album.PictureIds)
                {
                    var pic = await GetPicture(picid);
                    if (!pic.IsDeleted)
                    {
                        thesePics.Add(pic);
                    }
                }
            }
            catch (Exception e)
            {
            }

            return thesePics;
        }

        /// <summary>
        /// Local entries are cleared only after NetworkProvider.Delete reports success. With
        /// serverUpdate false, or a failed delete, nothing is touched and false is returned.
        /// </summary>
        public static async Task<bool> DeletePicture(Guid picId, bool serverUpdate)
        {
            if (serverUpdate)
            {
                if (await NetworkProvider.Delete("images/" + picId.ToString()))
                {
                    await BlobCache.UserAccount.Invalidate(picId.ToString());
                    // Source keys use the N format, 32 hex digits without hyphens, so for the same
                    // id they differ from the record key above, which uses the hyphenated default
                    // form.
                    await BlobCache.UserAccount.Invalidate(string.Format("Raw_{0}", picId.ToString("N")));
                    await BlobCache.UserAccount.Invalidate(string.Format("Thumb_{0}", picId.ToString("N")));
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// Never returns null. On a cache miss or read error it builds a fresh Picture with only Id
        /// set, marked IsLocal when a Raw_ source exists. That fallback is not written back to the
        /// cache.
        /// </summary>
        public static async Task<Models.Picture> GetPicture(Guid picId)
        {
            Models.Picture pic = null;
            try
            {
                // Akavache's GetObject throws for a missing key, so the empty catch turns a miss
                // into a null pic and the fallback path.
                pic = await BlobCache.UserAccount.GetObject<Models.Picture>(picId.ToString());
            }
            catch (Exception)
            {
            }

            if (pic != null) return pic;

            Models.PictureSource result = null;
            try 
            {
                result = await BlobCache.UserAccount.GetObject<Models.PictureSource>(string.Format("Raw_{0}", picId.ToString("N")));
            }
            catch (Exception)
            {
            }

            return new Models.Picture
            {
                Id = picId,
                IsLocal = result != null

            };
        }

        /// <summary>
        /// The server call comes first; if it throws, the exception propagates and the local model
        /// and cache stay unchanged. Its JObject result is ignored.
        /// </summary>
        public static async Task<Models.Picture> DeleteAudio(Models.Picture picture)
        {
            await NetworkProvider.Get<JObject>(string.Format("Images/rmaudio/{0}", picture.Id));
            picture.DeleteAudio();

            // Re-caching under the record key makes later GetPicture calls see the cleared audio.
            await BlobCache.UserAccount.InsertObject(picture.Id.ToString(), picture);
            return picture;
        }

        /// <summary>
        /// Returns the newest updatedAt seen, or the input date if nothing is newer, for the caller
        /// to pass next time. For example, input 10:00 with updates at 10:05 and 10:02 returns
        /// 10:05. When albumid is given, only pictures of that album are applied.
        /// </summary>
        public static async Task<DateTime> Synchronize(DateTime lastSyncDate, string albumid= null)
        {
            var cachedPictures = (await BlobCache.UserAccount.GetAllObjects<Garvirix.Models.Picture>()).ToList();

            // The server is asked for every image change since lastSyncDate, and each change
            // arrives as a raw JObject read field by field below.
            var pictureUpdates = await NetworkProvider.Post<List<JObject>>("images/since", new { data = lastSyncDate });

            var changedAlbums = new List<Models.Album>();

            foreach (var picObj in pictureUpdates)
            {
                try
                {
                    // The watermark advances before the album filters, so entries skipped by those
                    // filters still count toward the returned date.
                    if (lastSyncDate < (DateTime)picObj["updatedAt"]) lastSyncDate = (DateTime)picObj["updatedAt"];
                    var album = await AlbumProvider.GetAlbum((string)picObj["albumId"]);

                    // only sync the picture if the album is in our cache
                    if (!string.IsNullOrEmpty(albumid) && !albumid.Equals((string)picObj["albumId"])) continue;
                    // AlbumProvider.GetAlbum returning null means the album is not cached, so its
                    // pictures are ignored.
                    if (album == null) continue;
                    try
                    {
                        // Albums are kept once each by Id so each gets a single refresh message at
                        // the end.
                        if (changedAlbums.FirstOrDefault(a => a.Id.Equals(album.Id)) == null)
                        {
                            changedAlbums.Add(album);
                        }
                    }
                    catch (Exception e) { }

                    // cachedPictures is a snapshot taken once before the loop, so records inserted
                    // during this run are not found here.
                    var picture = cachedPictures.Find(obj => obj.Id == Guid.Parse((string)picObj["imageId"]));
                    if (picture != null)
                    {
                        // this picture is already known to us, just update it
                        picture.AudioStreamUrl = (string)picObj["audio"];
                        // Casting a missing deleted or commentCount field throws, and the outer
                        // catch skips this entry entirely.
                        picture.IsDeleted = ((bool)picObj["deleted"]);
                        picture.Url = (string)picObj["url"];
                        picture.CommentCount = (int)picObj["commentCount"];
                    }
                    else
                    {
                        picture = new Models.Picture
                        {
                            Id = Guid.Parse((string)picObj["imageId"]),
                            IsLocal = false,
                            AudioStreamUrl = (string)picObj["audio"],
                            IsDeleted = ((bool)picObj["deleted"]),
                            Url = (string)picObj["url"],
                            CommentCount = (int)picObj["commentCount"]
                        };
                    }

                    // A deleted picture is removed from its album but is still cached below with
                    // IsDeleted set, which GetPicturesForAlbum filters out.
                    if (picture.IsDeleted)
                    {
                        await AlbumProvider.DeletePictureFromAlbum(Guid.Parse((string)picObj["albumId"]), picture.Id);
                    }
                    else
                    {
                        // A live picture joins its album only if it has a server url or local
                        // data.
                        if (!string.IsNullOrEmpty(picture.Url) || picture.IsLocal)
                        {
                            // this is not a deleted picture, so we will save it and add it to the album
                            await AlbumProvider.AddPictureToAlbum((string)picObj["albumId"], picture, false);
                        }
                    }

                    await BlobCache.UserAccount.InsertObject(picture.Id.ToString(), picture);
                }
                catch (Exception e)
                {

                }

            }

            foreach (var a in changedAlbums)
            {
                // Sent only after every update is cached, with App.Messaging as sender and the
                // album Id as payload, so listeners reload finished data.
                Xamarin.Forms.MessagingCenter.Send<object, Guid>(App.Messaging, "ImageRefreshed", a.Id);
            }

            return lastSyncDate;
        }

        /// <summary>
        /// Overwrites only the record; its Raw_, Thumb_ and Web_ sources are left as they are.
        /// </summary>
        public static async Task UpdatePicture(Garvirix.Models.Picture picture)
        {
            await BlobCache.UserAccount.InsertObject(picture.Id.ToString(), picture);
        }

        /// <summary>
        /// The record is cached before PictureSourceProvider writes the image sources for the given
        /// bytes.
        /// </summary>
        public static async Task<Garvirix.Models.Picture> CreateAndSavePicture(byte[] data)
        {
            var pic = new Garvirix.Models.Picture
            {
                Id = Guid.NewGuid(),
                IsLocal = true,
                IsFavorite = false
            };
            await BlobCache.UserAccount.InsertObject(pic.Id.ToString(), pic);
            await PictureSourceProvider.CreateAndSaveLocalSources(pic, data);

            return pic;
        }

        /// <summary>
        /// Builds a local picture from a captured MediaFile. It writes the record first, then the
        /// full-size bytes under Raw_, then two resized copies under Thumb_ and Web_.
        /// </summary>
        public static async Task<Garvirix.Models.Picture> CreateAndSavePictureFromFile(MediaFile photo)
        {
            var pic = new Garvirix.Models.Picture
            {
                Id = Guid.NewGuid(),
                IsLocal = true,
                IsFavorite = false
            };
            await BlobCache.UserAccount.InsertObject(pic.Id.ToString(), pic);

            // DependencyService supplies the platform's IImageResizer implementation.
            var resizer = DependencyService.Get<IImageResizer>();
            using (var memstuff = new System.IO.MemoryStream())
            {
                // The stream is copied into memory so the bytes outlive the MediaFile, which is
                // disposed right after.
                using (var stream = photo.GetStream())
                    stream.CopyTo(memstuff);
                photo.Dispose();

                // Raw_ is written before any resizing, so the original survives even if both
                // resizes fail.
                await BlobCache.UserAccount.InsertObject(string.Format("Raw_{0}", pic.Id.ToString("N")),
                    new Models.PictureSource
                    {
                        Data = memstuff.ToArray()
                    });

                try
                {
                    // Each resize has its own try. A failure leaves only that entry missing, and
                    // the preload methods later count it as missing.
                    await BlobCache.UserAccount.InsertObject(string.Format("Thumb_{0}", pic.Id.ToString("N")),
                        new Models.PictureSource { Data = await resizer.ResizeImage(memstuff.ToArray(), 200, 0) });
                }
                catch (Exception e)
                {
                    
                }

                // now try to resize
                try
                {
                    await BlobCache.UserAccount.InsertObject(string.Format("Web_{0}", pic.Id.ToString("N")),
                        new Models.PictureSource { Data = await resizer.ResizeImage(memstuff.ToArray(), 640, 0) });
                }
                catch (Exception e)
                {
                    
                }

                memstuff.Dispose();
            }
            

            return pic;
        }

        /// <summary>
        /// Returns how many pictures in non-deleted albums lack a Thumb_ entry at scan time,
        /// whether or not they get filled. With Download false, or while Preloading is set, it only
        /// counts.
        /// </summary>
        public static async Task<int> PreloadThumbs(bool Download, Guid AlbumId = new Guid())
        {
            var allIds = new List<Guid>();
            var allAlbums = await BlobCache.UserAccount.GetAllObjects<Models.Album>();

            if (allAlbums != null)
            {
                foreach (var a in allAlbums.Where(a => !a.IsDeleted))
                {
                    {
                        foreach (var id in a.PictureIds)
                        {
                            try
                            {
                                // A missing key throws, so both the catch and a stored null count
                                // the id as needing a thumbnail.
                                var source = await BlobCache.UserAccount.GetObject<Models.PictureSource>(string.Format("Thumb_{0}", id.ToString("N")));
                                if (source == null)
                                {
                                    allIds.Add(id);
                                }
                            }
                            catch (Exception e)
                            {
                                allIds.Add(id);
                            }
                        }
                    }
                }
            }

            // Preloading is shared with PreloadImages, so while either method is filling, the
            // other skips its own fill loop.
            if (!Preloading && Download)
            {
                Preloading = true;
                foreach (var pictureid in allIds)
                {
                    try
                    {
                        // A cached Raw_ source is preferred: it is resized locally and continue
                        // skips the server request.
                        var source = await BlobCache.UserAccount.GetObject<Models.PictureSource>(string.Format("Raw_{0}", pictureid.ToString("N")));
                        if (source != null)
                        {
                            var resizer = DependencyService.Get<IImageResizer>();
                            await BlobCache.UserAccount.InsertObject(string.Format("Thumb_{0}", pictureid.ToString("N")),
                                new Models.PictureSource { Data = await resizer.ResizeImage(source.Data, 200, 0) });
                            // Clearing Data drops this loop's reference to the full-size bytes.
                            source.Data = null;
                            continue;
                        }
                    }
                    catch (Exception e)
                    {
                        
                    }

                    // this means we don't have the raw - go get them from server
                    try
                    {
                        // Reached when there is no Raw_ entry or the local resize threw. The path
                        // is passed through NetworkProvider.ToServer before download.
                        string imageString = "https://s1.content.example/" + "Images/thumb/" + pictureid.ToString();
                        byte[] imageBuffer = await new System.Net.Http.HttpClient().GetByteArrayAsync(NetworkProvider.ToServer(imageString));
                        if (imageBuffer != null)
                        {
                            await BlobCache.UserAccount.InsertObject(
                            string.Format("Thumb_{0}", pictureid.ToString("N")),
                            new Models.PictureSource
                            {
                                Data = imageBuffer
                            });
                        }
                        
                    }
                    catch (Exception e)
                    {
                        
                    }
                    
                }

                // Reset after the loop; download failures are caught per id, so the loop itself
                // runs to the end.
                Preloading = false;
            }

            return allIds.Count();
        }

        /// <summary>
        /// Marks that one of the preload methods is running its fill loop.
        /// </summary>
        private static bool Preloading;

        /// <summary>
        /// Works like PreloadThumbs but checks Web_ entries and always downloads the phone-sized
        /// image from the server, never resizing locally. Returns the count of ids missing at scan
        /// time.
        /// </summary>
        public static async Task<int> PreloadImages(bool Download)
        {
            var allIds = new List<Guid>();
            var allAlbums = await BlobCache.UserAccount.GetAllObjects<Models.Album>();

            if (allAlbums != null)
            {
                foreach (var a in allAlbums.Where(a => !a.IsDeleted))
                {
                    {
                        foreach (var id in a.PictureIds)
                        {
                            try
                            {
                                // As in PreloadThumbs, a throw on a missing key and a stored null
                                // both mark the id as needing a download.
                                var source = await BlobCache.UserAccount.GetObject<Models.PictureSource>(string.Format("Web_{0}", id.ToString("N")));
                                if (source == null)
                                {
                                    allIds.Add(id);
                                }
                            }
                            catch (Exception e)
                            {
                                allIds.Add(id);
                            }
                        }
                    }
                }
            }

            if (!Preloading && Download)
            {
                Preloading = true;
                foreach (var id in allIds)
                {
                    try
                    {
                        // The path is built from the default hyphenated id form, while the cache
                        // key below uses the N form.
                        string imageString = "https://s1.content.example/" + "Images/phone/" + id.ToString();
                        byte[] imageBuffer = await new System.Net.Http.HttpClient().GetByteArrayAsync(NetworkProvider.ToServer(imageString));
                        if (imageBuffer != null)
                        {
                            //Now save the image locally
                            await BlobCache.UserAccount.InsertObject(
                            string.Format("Web_{0}", id.ToString("N")),
                            new Models.PictureSource
                            {
                                Data = imageBuffer
                            });
                        }
                    }
                    catch (Exception e)
                    {
                        
                    }
                }
                Preloading = false;
            }

            return allIds.Count();
        }
    }
}
