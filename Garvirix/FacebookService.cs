/*
 * Fetches the signed-in user's profile from the Facebook Graph API with a caller-supplied access
 * token and turns the JSON reply into a FacebookProfile. GetFacebookProfileAsync builds the
 * request URL and passes it through NetworkProvider.ToServer. Json.NET then deserializes the body
 * into FacebookProfile and its nested Pictures, Cover, AgeRange and Devices types.
 */
using System;
using System.Net.Http;
using System.Threading.Tasks;
using Newtonsoft.Json;

namespace Garvirix
{
    /// <summary>
    /// Json.NET matches plain property names case-insensitively, so "name" fills Name, and only the
    /// snake_case fields need JsonProperty. Requested fields with no property here, such as work or
    /// hometown, are dropped during deserialization.
    /// </summary>
    public class FacebookProfile
    {
        public string Name { get; set; }
        public Pictures Picture { get; set; }
        public string Locale { get; set; }
        public string Link { get; set; }
        public Cover Cover { get; set; }
        [JsonProperty("age_range")]
        public AgeRange AgeRange { get; set; }
        public Devices[] Devices { get; set; }
        [JsonProperty("first_name")]
        public string FirstName { get; set; }
        [JsonProperty("last_name")]
        public string LastName { get; set; }
        public string Gender { get; set; }
        [JsonProperty("is_verified")]
        public bool IsVerified { get; set; }
        public string Id { get; set; }
        public string email { get; set; }
    }

    public class Pictures
    {
        public Data Data { get; set; }
    }

    public class Data
    {
        public bool IsSilhouette { get; set; }
        public string Url { get; set; }
    }

    public class Cover
    {
        public string Id { get; set; }

        public int OffsetY { get; set; }

        public string Source { get; set; }
    }

    public class AgeRange
    {
        public int Min { get; set; }
    }

    public class Devices
    {
        public string Os { get; set; }
    }

    public class FacebookServices
    {
        public async Task<FacebookProfile> GetFacebookProfileAsync(string accessToken)
        {
            var requestUrl =
                "https://graph.facebook.com/v2.4/me/?fields=name,picture,work,website,religion,location,locale,link,cover,age_range,birthday,devices,email,first_name,last_name,gender,hometown,is_verified,languages&Scopes=email&access_token="
                + accessToken;

            using var httpClient = new HttpClient();
            // A new HttpClient is created and disposed for each call. GetStringAsync throws on a
            // non-success status, so a failed request reaches the caller as an exception rather
            // than as a null profile.
            var userJson = await httpClient.GetStringAsync(NetworkProvider.ToServer(requestUrl));

            return JsonConvert.DeserializeObject<FacebookProfile>(userJson);
        }

    }
}
