/*
 * Plain data linking a sender and an album to ShareSettings permissions and a send time.
 */
using System;
using Newtonsoft.Json;
namespace Garvirix.Models
{
    public class AlbumCollaborationRequest
    {
        public Guid SenderId { get; set; }

        public ShareSettings[] Permissions { get; set; }

        public Guid AlbumId { get; set; }

        public DateTimeOffset DateSent { get; set; }
    }
}
