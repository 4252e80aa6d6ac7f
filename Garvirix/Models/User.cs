/*
 * Json.NET model of the app user; Id parses userId as a Guid, and FullName joins first and last
 * name but is excluded by JsonIgnore.
 */
using System;
using Newtonsoft.Json;

namespace Garvirix.Models
{
    [JsonObject]
    public class User
    {
        [JsonProperty("userId")]
        public Guid Id { get; set; }

        [JsonProperty("firstName")]
        public string FirstName { get; set; }

        [JsonProperty("lastName")]
        public string LastName { get; set; }

        [JsonProperty("email")]
        public string Email { get; set; }

        [JsonProperty("phoneNumber")]
        public string PhoneNumber { get; set; }

        [JsonProperty("image")]
        public string Image { get; set; }

        [JsonIgnore]
        public string FullName => $"{FirstName} {LastName}";

    }
}
