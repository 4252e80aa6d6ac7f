/*
 * Json.NET model of an album invite: Id parses collaboratorId as a Guid, the album keys use their
 * own spellings album_name and albumid, and FullName is excluded by JsonIgnore.
 */
using System;
using Newtonsoft.Json;

namespace Garvirix.Models
{
    [JsonObject]
    public class Invite
    {
        [JsonProperty("collaboratorId")]
        public Guid Id { get; set; }

        [JsonProperty("firstName")]
        public string FirstName { get; set; }

        [JsonProperty("lastName")]
        public string LastName { get; set; }

        [JsonProperty("album_name")]
        public string AlbumName { get; set; }

        [JsonProperty("status")]
        public string Status { get; set; }

        [JsonProperty("albumid")]
        public string AlbumId { get; set; }

        [JsonIgnore]
        public string FullName => $"{FirstName} {LastName}";

    }
}
