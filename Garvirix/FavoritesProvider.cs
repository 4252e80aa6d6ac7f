/*
 * Keeps picture favorite flags in step with the server. Synchronize pulls changes since the last
 * stored mark into local pictures, and SetFavorite changes one picture locally and then tells the
 * server. GetFavoritePictures filters the Picture objects held in the UserAccount cache.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Newtonsoft.Json.Linq;
using Akavache;
using System.Reactive;
using System.Reactive.Linq;

namespace Garvirix
{
	public class FavoritesProvider
	{
		public static async Task Synchronize()
		{
			// The mark is stored under the key "LastFavoriteSynchro"; on first run it falls back
			// to 1970-01-01, so every favorite is fetched.
			var lastSynchro = await BlobCache.UserAccount.GetOrFetchObject<System.DateTime> ("LastFavoriteSynchro",async () => {
						
				return new System.DateTime (1970, 1, 1);
			});
			// The next mark is taken before the request, so changes made while this batch is
			// applied fall after it and are fetched next time.
			var syncStart = DateTime.Now;
			var list = await NetworkProvider.Get<IList<JObject>> ($"favorites/since?date={lastSynchro.ToString ("O")}");
			foreach (var jObj in list) {
				var id = System.Guid.Parse (((string)jObj ["objectId"]));
				var isFavorite = (bool)jObj ["isFavorite"];

				var picture = await PictureProvider.GetPicture (id);
				picture.IsFavorite = isFavorite;

				await PictureProvider.UpdatePicture (picture);
			}

			// The mark is written only after every item is applied. If any lookup or update
			// throws, the old mark stays and the whole batch is fetched again next time.
			await BlobCache.UserAccount.InsertObject<System.DateTime> ("LastFavoriteSynchro",syncStart );
		}

		public static async Task SetFavorite(Models.Picture picture, bool isfav){
			picture.IsFavorite = isfav;
			await PictureProvider.UpdatePicture(picture);
			// The local flag is saved before the request, so it stays changed even if the post
			// fails.
			if (isfav)
				await NetworkProvider.Post($"favorites/add/{picture.Id.ToString()}",new {});
			else
				await NetworkProvider.Post($"favorites/rm/{picture.Id.ToString()}",new {});
		}

		public async static Task<List<Models.Picture>> GetFavoritePictures ()
		{
			var allPicts = await BlobCache.UserAccount.GetAllObjects<Models.Picture> ();
			return allPicts.Where (arg => arg.IsFavorite).ToList();
		}
	}
}
