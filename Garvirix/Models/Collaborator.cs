/*
 * Json.NET model of an album collaborator whose properties map to camelCase JSON keys, with
 * InvitedAt read from the createdAt key.
 */
using System;
using Newtonsoft.Json;

namespace Garvirix.Models
{
    [JsonObject]
    public class Collaborator
    {
        [JsonProperty("collaboratorId")]
        public string Id { get; set; }

        [JsonProperty("albumId")]
        public string AlbumId { get; set; }

        [JsonProperty("email")]
        public string Email { get; set; }

        [JsonProperty("phoneNumber")]
        public string PhoneNumber { get; set; }

        [JsonProperty("status")]
        public string Status { get; set; }

        [JsonProperty("createdAt")]
        public DateTime InvitedAt { get; set; }
    }
}
