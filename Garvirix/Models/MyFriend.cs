/*
 * Json.NET model of a friend; Image builds a fixed icon address from UserId and, having no
 * JsonIgnore, is written on serialization but never read back.
 */
using Newtonsoft.Json;

namespace Garvirix.Models
{
    [JsonObject]
    public class MyFriend
    {
        [JsonProperty("userId")]
        public string UserId { get; set; }

        [JsonProperty("firstName")]
        public string FirstName { get; set; }

        [JsonProperty("lastName")]
        public string LastName { get; set; }

        [JsonProperty("phoneNumber")]
        public string PhoneNumber { get; set; }

        public string Image => $"https://app.example/users/icon/{UserId}.jpg";
    }
}
