/*
 * Json.NET model of a picture comment; OptIn means only attributed members are serialized, so the
 * computed FullName never is.
 */
using System;
using Newtonsoft.Json;

namespace Garvirix.Models
{
    [JsonObject(MemberSerialization.OptIn)]
    public class Comment
    {
        [JsonProperty("url")]
        public string Image { get; set; }

        [JsonProperty("firstName")]
        public string FirstName { get; set; }

        [JsonProperty("lastName")]
        public string LastName { get; set; }

        [JsonProperty("text")]
        public string Text { get; set; }

        [JsonProperty("createdAt")]
        public DateTime CreatedAt { get; set; }

        /// <summary>
        /// Joins with one space, so a null last name gives, for example, "Ann ".
        /// </summary>
        public string FullName => $"{FirstName} {LastName}";
        
    }
}
