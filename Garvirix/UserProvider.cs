using System;
using System.Threading.Tasks;
using System.Reactive.Linq;
using Akavache;
using Newtonsoft.Json;
using Garvirix.Models;

namespace Garvirix
{
    /// <summary>
    /// The signed-in user: stored in the cache under "CurrentUser" and kept in memory, since it is
    /// read from many background tasks. Callers get a copy, so an edit that is never saved (a
    /// cancelled profile form) does not change the stored user.
    /// </summary>
    public class UserProvider
    {
        private const string CurrentUserKey = "CurrentUser";
        private static User currentUser;

        /// <summary>
        /// Reads the stored user into memory. Never throws: with nothing stored the memory copy
        /// stays as it was.
        /// </summary>
        public static async Task LoadUser()
        {
            try
            {
                var user = await BlobCache.UserAccount.GetObject<User>(CurrentUserKey);
                if (user != null)
                {
                    currentUser = user;
                }
            }
            catch (Exception e)
            {
                Debug.error("LoadUser: no stored user " + e.Message);
            }
        }

        /// <summary>
        /// Returns a copy of the signed-in user, or null when nobody has signed in.
        /// </summary>
        public static async Task<User> GetCurrentUser()
        {
            if (currentUser == null)
            {
                await LoadUser();
            }
            return Copy(currentUser);
        }

        /// <summary>
        /// The user is stored before this returns, so the sync that follows a login already sees it.
        /// </summary>
        public static async Task SetCurrentUser(User user)
        {
            await BlobCache.UserAccount.InsertObject(CurrentUserKey, user);
            currentUser = Copy(user);
        }

        private static User Copy(User user)
        {
            return user == null ? null : JsonConvert.DeserializeObject<User>(JsonConvert.SerializeObject(user));
        }
    }
}
