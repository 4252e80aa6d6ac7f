/*
 * Record of a push notification with sender, album and image ids, read state and a type string.
 */
using System;
namespace Garvirix.Models
{
    public class PushNotification
    {
        public Guid NotificationId { get; set; }

        public string Message { get; set; }

        public bool Clicked { get; set; }

        public DateTimeOffset Recieved { get; set; } = DateTimeOffset.UtcNow;

        public Guid SenderId { get; set; }

        public Guid AlbumId { get; set; }

        public Guid ImageId { get; set; }

        public string Type { get; set; }

        public bool IsRead { get; set; }

        /// <summary>
        /// The D format gives the current culture's long date pattern, without the time.
        /// </summary>
        public string RecievedString => Recieved.ToString("D");

        /// <summary>
        /// True only for the Type values comment, image_add and audio_add, compared
        /// case-sensitively; null or any other value gives false.
        /// </summary>
        public bool HasNavigation 
        {
            get 
            {
                if (Type == "comment")
                    return true;
                if (Type == "image_add")
                    return true;
                if (Type == "audio_add")
                    return true;
                else
                    return false;
            }
        }
    }
}
