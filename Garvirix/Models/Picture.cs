/*
 * Bindable photo model filled by Json.NET, including private backing fields marked with
 * JsonProperty, while views bind to Source and the audio flags. Each Load method takes image bytes
 * from the per-user Akavache cache, then from PictureSourceProvider when IsLocal is set, then from
 * a remote address, and assigns the result to Source. The Release methods clear _cacheSources and
 * Source. Audio state spans AudioStreamUrl, a lazily derived AudioId and a SoundFile fetched by
 * SoundProvider.
 */
using System;
using System.Collections.Generic;
using System.Reactive.Linq;
using Akavache;
using Newtonsoft.Json;

using PCLStorage;
using Plugin.Connectivity;
using Prism.Mvvm;
using Garvirix.Services;
using Xamarin.Forms;
using System.Threading.Tasks;

namespace Garvirix.Models
{
    [JsonObject(MemberSerialization.OptOut)]
    public class Picture : BindableBase
    {
        [JsonProperty("imageId")]
        public Guid Id { get; set; }
        /// <summary>
        /// Private, yet read and written by Json.NET because of the attribute; the public wrapper
        /// raises change notifications.
        /// </summary>
        [JsonProperty("isFavorite")]
        private bool _isFavorite;

        public bool IsFavorite
        {
            get => _isFavorite;
            set => SetProperty(ref _isFavorite, value);
        }

        [JsonProperty("createdAt")]
        public DateTime DateCreated { get; set; }

        [JsonProperty("audio")]
        private string _audioStreamUrl;

        public string AudioStreamUrl
        {
            get { return _audioStreamUrl; }
            set {
                // Keeps the current SoundFile only when old and new URLs are both non-empty and
                // equal: setting the same URL again keeps it, while null, empty or a different URL
                // clears it.
                if (string.IsNullOrEmpty(_audioStreamUrl) || string.IsNullOrEmpty(value) || !_audioStreamUrl.Equals(value))
                {
                    //audio url changed - reset the sound file
                    SoundFile = null;
                }
                SetProperty(ref _audioStreamUrl, value);
                // HasSoundFile also depends on the URL, so it is raised again after the new value
                // is stored.
                OnPropertyChanged(nameof(HasSoundFile));
            }
        }

        private bool _isLocal;

        public bool IsLocal
        {
            get { return _isLocal; }
            set { SetProperty(ref _isLocal, value); }
        }

        private bool _isCurrentPicture;

        public bool IsCurrentPicture
        {
            get { return _isCurrentPicture; }
            set { SetProperty(ref _isCurrentPicture, value); }
        }

        public bool IsThumbUrl = true;

        public bool IsWebUrl = true;

        [JsonIgnore]
        private Dictionary<PictureSourceType, ImageSource> _cacheSources = new Dictionary<PictureSourceType, ImageSource>();

        [JsonIgnore]
        private ImageSource _source = "Loader.png";
        [JsonProperty("deleted")]
        private bool _isDeleted;

        public Picture()
        {
            IsLocal = true;

            //Create cached thumb/web sources
            _cacheSources[PictureSourceType.Thumb] = null;
            _cacheSources[PictureSourceType.Web] = null;
            _cacheSources[PictureSourceType.Raw] = null;
        }

        public bool IsDeleted
        {
            get { return _isDeleted; }
            set { SetProperty(ref _isDeleted, value); }
        }

        [JsonProperty("url")]
        private string _url;

        public string Url
        {
            get { return _url; }
            set { SetProperty(ref _url, value); }
        }

        [JsonProperty("commentCount")]
        public int CommentCount { get; set; }

        /// <summary>
        /// Json.NET calls ShouldSerialize plus a property name before writing that property, so
        /// Source is always left out.
        /// </summary>
        public bool ShouldSerializeSource()
        {
            return false;
        }

        [JsonIgnore]
        public bool HasComments => CommentCount > 0;

        [JsonIgnore]
        public ImageSource Source
        {
            get { return _source; }
            set { SetProperty(ref _source, value); }
        }

        /// <summary>
        /// True when a downloaded file exists or a stream URL is set, so audio counts as present
        /// before it is fetched.
        /// </summary>
        public bool HasSoundFile => SoundFile != null || !string.IsNullOrEmpty(AudioStreamUrl);

        [JsonIgnore]
        private IFile _soundFile;

        [JsonIgnore]
        public IFile SoundFile
        {
            get { return _soundFile; }
            set
            {
                SetProperty(ref _soundFile, value);
                //update audio button.
                OnPropertyChanged(nameof(HasSoundFile));
            }
        }

        /// <summary>
        /// For a local picture the raw source is built on the first call and reused on later ones.
        /// </summary>
        public async Task LoadRawImageAsync()
        {
            //Get local Image if it does not exists - create
            if (IsLocal)
            {
                if (_cacheSources[PictureSourceType.Raw] == null)
                {
                    var picData = await PictureSourceProvider.GetSourceForPicture(this, PictureSourceType.Raw);
                    // FromStream takes a factory, so each read gets a fresh MemoryStream over the
                    // same bytes.
                    _cacheSources[PictureSourceType.Raw] =  ImageSource.FromStream(() => new System.IO.MemoryStream(picData.Data));
                }
                Source = _cacheSources[PictureSourceType.Raw];
            }
            else
            {
                throw new NotImplementedException();
            }
        }

        /// <summary>
        /// Tries cached web bytes first, then the provider, then the remote address; any exception
        /// is caught and discarded, so callers never see a failure.
        /// </summary>
        public async Task LoadWebImageAsync()
        {
            //Get web image source.
            try
            {                
                PictureSource web = null;
                IsWebUrl = false;
                _cacheSources[PictureSourceType.Web] = null;
                try
                {
                    // Keys use the Id as 32 hex digits without hyphens; a missing key surfaces as
                    // an exception and is treated as a cache miss.
                    web = await BlobCache.UserAccount.GetObject<PictureSource>($"Web_{Id.ToString("N")}");
                }
                catch (Exception)
                {
                    web = null;
                }
                if (web != null)
                {
                    Source = ImageSource.FromStream(() => new System.IO.MemoryStream(web.Data));
                }
                else if (IsLocal)
                {
                    var picData = await PictureSourceProvider.GetSourceForPicture(this, PictureSourceType.Web);
                    Source = ImageSource.FromStream(() => new System.IO.MemoryStream(picData.Data));
                    // Stores the locally produced bytes under the same key, so the next call takes
                    // the cache branch.
                    await BlobCache.UserAccount.InsertObject($"Web_{Id.ToString("N")}", picData);
                }
                else
                {
                    Source = $"https://images.example/Images/phone/{Id.ToString()}";
                }
            }
            catch(Exception ex)
            {
            }            
        }

        /// <summary>
        /// Same lookup order as the web load, but thumb bytes from the provider are not written
        /// back to the cache.
        /// </summary>
        public async Task LoadThumbImageAsync()
        {
            try {   
                PictureSource thumb = null;
                try
                {
                    thumb = await BlobCache.UserAccount.GetObject<PictureSource>($"Thumb_{Id.ToString("N")}");
                }
                catch (Exception)
                {
                    thumb = null;
                }
                if (thumb != null)
                {
                    Source = ImageSource.FromStream(() => new System.IO.MemoryStream(thumb.Data));
                }
                else if (IsLocal)
                {
                    var picData = await PictureSourceProvider.GetSourceForPicture(this, PictureSourceType.Thumb);
                    Source = ImageSource.FromStream(() => new System.IO.MemoryStream(picData.Data));
                }
                else
                {
                    Source = $"https://images.example/Images/thumb/{Id.ToString()}";
                    IsThumbUrl = true;
                }

            }
            catch(Exception ex)
            {
            }
        }

        public void ReleaseThumbImage()
        {
            _cacheSources[PictureSourceType.Thumb] = null;
            Source = null;
        }

        public void ReleaseWebImage()
        {
            if (_cacheSources[PictureSourceType.Web] != null)
            {
                _cacheSources[PictureSourceType.Web].Cancel();
            }
            _cacheSources[PictureSourceType.Web] = null;
            // Sets the backing field without notification, so the following Source assignment
            // compares null against the thumb source.
            _source = _cacheSources[PictureSourceType.Thumb];
            Source = null;
        }

        public async Task LoadSoundFileAsync()
        {
            try
            {                
                // AudioId comes from the stream URL or from CreateAudioId; without either, nothing
                // is fetched, and SoundProvider failures are discarded.
                if (!string.IsNullOrEmpty(AudioId))
                {
                    SoundFile = await SoundProvider.GetSoundFile(this);
                }
            }
            catch(Exception ex)
            {

            }
        }

        [JsonIgnore]
        public string AudioId
        {
            get { 
                // Derived once and cached: the text after the last slash up to its first dot, e.g.
                // a/b/clip.v2.mp3 gives clip; later URL changes leave the cached value.
                if(_AudioId == null && !string.IsNullOrEmpty(AudioStreamUrl))
                {
                    var segments = AudioStreamUrl.Split('/');
                    var nameParts = segments[segments.Length - 1].Split('.');
                    _AudioId = nameParts[0];
                }
                return _AudioId; 
            }
            set { SetProperty(ref _AudioId, value); }
        }

        [JsonIgnore]
        private string _AudioId;

        public string CreateAudioId()
        {
            // A new hyphenated Guid string replaces any derived id, and because it is non-null the
            // getter returns it from then on.
            AudioId = Guid.NewGuid().ToString();
            return AudioId;
        }

        public void DeleteAudio()
        {
            // Clearing the URL also clears SoundFile through its setter; both steps raise
            // HasSoundFile.
            SoundFile = null;
            AudioStreamUrl = null;
        }
    }
}
