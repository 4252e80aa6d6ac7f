/*
 * Holds one album's server fields for JSON exchange and data binding, plus values derived from
 * them for display. The permission string is the single source for the IsFriends and IsPublic
 * flags: their setters write back into it, and its setter raises their change notifications. The
 * picture ids, thumbnail and loaded pictures sit beside the serialized fields. CoverPhoto chooses
 * among PictureIds, and IsOwner may claim an album that has no creator for the caller.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using Xamarin.Forms;
using Prism.Mvvm;
using Newtonsoft.Json;

namespace Garvirix.Models
{
    [JsonObject]
    public class Album : BindableBase
    {
        #region albumDetails

        [JsonProperty("albumId")]
        public Guid Id { get; set; }

        [JsonProperty("userId")]
        public Guid CreatorId { get; set; }

        [JsonProperty("name")]
        public string Title { get; set; }

        [JsonProperty("collaborative")]
        public bool IsCollaborative { get; set; }

        /// <summary>
        /// Newtonsoft reads and writes this private field through its attribute, so "friends" stays
        /// only when the incoming JSON has no permission key.
        /// </summary>
        [JsonProperty("permission")]
        private string _permission = "friends";
        public string Permission
        {
            get
            {
                return _permission;
            }
            set
            {
                // Both flags are computed from this string, so bindings to them are told to
                // refresh on every set.
                SetProperty(ref _permission, value);
                this.OnPropertyChanged(nameof(IsFriends));
                this.OnPropertyChanged(nameof(IsPublic));
            }
        }
        
        [JsonProperty("deleted")]
        private bool _isDeleted;
        public bool IsDeleted
        {
            get
            {
                return _isDeleted;
            }
            set
            {
                SetProperty(ref _isDeleted, value);
            }
        }

        [JsonProperty("createdAt")]
        public DateTime DateCreated { get; set; }

        [JsonProperty("coverPhotoId")]
        public string CoverPhotoId { get; set; }

        /// <summary>
        /// True only when Permission is exactly "friends"; a null Permission throws here.
        /// </summary>
        [JsonIgnore]
        public bool IsFriends
        {
            get
            {
                return Permission.Equals("friends");
            }
            set
            {
                // Clearing this flag sets "private" only when the album isn't public, so "public"
                // with IsFriends = false stays "public", while "friends" with IsFriends = false
                // becomes "private".
                if(value)
                {
                    Permission = "friends";
                }
                else if(!IsPublic)
                {
                    Permission = "private";
                }
            }
        }

        [JsonIgnore]
        public bool IsPublic
        {
            get
            {
                return Permission.Equals("public");
            }
            set
            {
                // Mirrors IsFriends: false drops to "private" only when the album isn't shared
                // with friends, so "friends" with IsPublic = false is left unchanged.
                if (value)
                {
                    Permission = "public";
                }
                else if (!IsFriends)
                {
                    Permission = "private";
                }
            }
        }
        #endregion

        #region properties

        public List<Guid> PictureIds { get; set; }

        public bool ShouldSerializePictureIds
        {
            get
            {
                return false;
            }
        }

        [JsonIgnore]
        User Owner { get; set; }

        [JsonIgnore]
        private ImageSource _thumbnail;

        [JsonIgnore]
        public ImageSource Thumbnail {
            get
            {
                return _thumbnail;
            }
            set
            {
                SetProperty(ref _thumbnail, value);
            }
        }

        public bool ShouldSerializeThumbnail
        {
            get
            {
                return false;
            }
        }

        /// <summary>
        /// Loaded pictures are kept out of JSON and raise a change notification only when the whole
        /// collection is replaced.
        /// </summary>
        [JsonIgnore]
        private ObservableCollection<Picture> _pics;

        [JsonIgnore]
        public ObservableCollection<Picture> Pictures
        {
            get
            {
                return _pics;
            }
            set
            {
                SetProperty(ref _pics, value);
            }
        }

        public bool ShouldSerializePictures
        {
            get
            {
                return false;
            }
        }
        #endregion

        #region Helpers
        /// <summary>
        /// Formats the creation date as a two-digit day, full month name and four-digit year,
        /// followed by fixed location text.
        /// </summary>
        [JsonIgnore]
        public string PrimaryInfo
        {
            get
            {
                return $"{DateCreated.ToString("dd MMMM yyyy")} | Lincoln, NE";
            }
        }

        /// <summary>
        /// Requires PictureIds to be set. It returns Guid.Empty for an empty list, the stored cover
        /// when it is in the list, and the first id otherwise; ids [A, B] with CoverPhotoId B give
        /// B, and a cover id not in the list gives A. A CoverPhotoId that isn't a valid GUID makes
        /// Guid.Parse throw.
        /// </summary>
        public Guid CoverPhoto
        {
            get
            {
                if (PictureIds.Count() == 0)
                    return default(Guid);

                if (String.IsNullOrEmpty(CoverPhotoId) || (!PictureIds.Contains(Guid.Parse(CoverPhotoId))))
                {
                    return PictureIds.FirstOrDefault();
                }
                else
                {
                    return Guid.Parse(CoverPhotoId);
                }
            }
        }
        #endregion

        /// <summary>
        /// Has a side effect: an album whose creator is Guid.Empty is assigned to the given user,
        /// so the first call on it returns true and later calls with other ids return false.
        /// </summary>
        public bool IsOwner(Guid UserId)
        {

            if (CreatorId == default(Guid))
                CreatorId = UserId;

            return CreatorId.Equals(UserId);
        }

        public Album()
        {

        }
    }
}
