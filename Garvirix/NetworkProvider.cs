/*
 * Sends the app's HTTP requests to its server and reads back a JSON envelope. Each public method
 * creates its own HttpClient through createClient, sends to BaseUrl plus a relative path, and
 * disposes the client before returning. The server is expected to answer with an object holding a
 * boolean "success" and, for the generic methods, a "data" member that is turned into T.
 * Connection failures are reported with an alert or a red toast and return false or default(T).
 * RequestBin posts log entries and reports only whether sending threw.
 */
using System;
using System.Collections.Generic;
using System.Text;
using System.Threading.Tasks;

using Acr.UserDialogs;
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;

using Garvirix.Helpers;
using System.Net.Http;
using System.Net.Http.Headers;

namespace Garvirix {

public class NetworkProvider {
	/// <summary>
	/// The variable is read on each access, so a change at run time affects later requests. Paths
	/// are joined to it by plain string concatenation, so whether the server value ends in a slash
	/// decides the separator.
	/// </summary>
	public static string BaseUrl => Environment.GetEnvironmentVariable("GARVIRIX_SERVER") ?? "https://s1.server.example/";

	// With GARVIRIX_SERVER set, an absolute URL that the app fetches goes to that server: its scheme and host are replaced.
	public static string ToServer(string url) {
		string server = Environment.GetEnvironmentVariable("GARVIRIX_SERVER");
		if (String.IsNullOrEmpty(server) || String.IsNullOrEmpty(url))
			return url;
		Uri uri = new Uri(url);
		return new Uri(new Uri(server), uri.PathAndQuery + uri.Fragment).ToString();
	}

	//Get without Data
	public static async Task<bool> Get(string url) {	
		HttpClient client = createClient();
		HttpResponseMessage response;		
		try {	
			// Only failures to connect throw here; a 404 or 500 response still reaches the JSON
			// parsing below with whatever body it has.
			response = await client.GetAsync(BaseUrl + url);
		
		}catch(Exception e) { 
			Debug.error("Exception in get " + BaseUrl + url + " " + e.StackTrace);
			await UserDialogs.Instance.AlertAsync("Could not connect to garvirix server", "Network Error");
			client.Dispose();
			return false;
		}
		Dictionary<string, object> data = JsonConvert.DeserializeObject<Dictionary<string, object>>(await response.Content.ReadAsStringAsync());
		client.Dispose ();
		// The value is a boxed bool from Newtonsoft. A body without a boolean "success" member
		// makes the lookup or cast throw to the caller, after the client has been disposed.
		return (bool)data ["success"];
	}
	
	//Get with Data
	public static async Task<T> Get<T>(string url) {
		HttpClient client = createClient ();	
		
		
		HttpResponseMessage response;

		try {	
			response = await client.GetAsync(BaseUrl + url);
		
		}catch(Exception e) { 
			UserDialogs.Instance.Toast( new ToastConfig("Network Error") {
				BackgroundColor = System.Drawing.Color.Red,
				MessageTextColor = System.Drawing.Color.White,
				Duration = TimeSpan.FromSeconds(5)
			});
			client.Dispose ();
			return default(T);
		}

		Dictionary<string, object> data = JsonConvert.DeserializeObject<Dictionary<string, object>>(await response.Content.ReadAsStringAsync());
		if((bool)data["success"]) {
			// Nested JSON arrives as a token object, not as T, so it is written back to text and
			// parsed again as T. For example, {"success":true,"data":{"id":3}} gives a T whose id
			// is 3.
			T value = JsonConvert.DeserializeObject<T>(JsonConvert.SerializeObject(data["data"]));
			client.Dispose ();
			return value;
		} else {
			client.Dispose ();
			return default(T);	
		}
	}

    //Delete request
    public static async Task<bool> Delete(string url)
    {
        HttpClient client = createClient();
        HttpResponseMessage response;
        try
        {
            response = await client.DeleteAsync(BaseUrl + url);
        }
        catch (Exception e)
        {
            // Unlike Get and Post, this log line leaves out the URL and stack trace.
            Debug.error("Exception in DELETE");
			await UserDialogs.Instance.AlertAsync("Could not connect to garvirix server", "Network Error");
			client.Dispose();
			return false;
        }
        Dictionary<string, object> data = JsonConvert.DeserializeObject<Dictionary<string, object>>(await response.Content.ReadAsStringAsync());
        client.Dispose();
        return (bool)data["success"];
    }


	//Post without response data
	public static async Task<bool> Post(string url, object data) {
		HttpClient client = createClient ();

		HttpResponseMessage response;
		//Check if content being sent is non-Json and handle appropriately
		try{
			if(data is HttpContent){
				// Ready-made content, such as a form or multipart body, is sent as is, without
				// JSON wrapping or enum conversion.
				response = await client.PostAsync(BaseUrl + url,(HttpContent)data);
			}else{

				// StringEnumConverter writes enum values as their names rather than as numbers.
				StringContent postData = new StringContent(JsonConvert.SerializeObject(data, Formatting.Indented, new StringEnumConverter ()), Encoding.UTF8, "application/json");
				response = await client.PostAsync(BaseUrl + url,postData);
			}


		}
		catch(Exception e) { 
			Debug.error("Exception in post " + BaseUrl + url + " " + e.StackTrace);
			await UserDialogs.Instance.AlertAsync("Could not connect to garvirix server", "Network Error");
			client.Dispose ();
			return false;
        }

		bool returnData = false;
		// Only this method catches parse errors in the reply, so a malformed or non-JSON body
		// yields false and a log line instead of an exception.
		try{
			Dictionary<string, object> prepData = JsonConvert.DeserializeObject<Dictionary<string, object>>(await response.Content.ReadAsStringAsync());
			returnData = (bool)prepData["success"];
		}catch(Exception e) {
			Debug.error("Exception in post " + BaseUrl + url + " " + e.StackTrace);
		}

		client.Dispose ();
		return returnData;
	}

	// POST - Send data and parse the response data
	public static async Task<T> Post<T>(string url, object data) {
		HttpClient client = createClient ();

		HttpResponseMessage response;
		//Check if the data being sent is non-JSON and handle appropriately
		try {
			if(data is HttpContent){
				response = await client.PostAsync(BaseUrl + url,(HttpContent)data);
			}else{

				StringContent postData = new StringContent(JsonConvert.SerializeObject(data, Formatting.Indented, new StringEnumConverter ()), Encoding.UTF8, "application/json");
				response = await client.PostAsync(BaseUrl + url,postData);
			}
		}
		catch(Exception e) {
			Debug.error ("Exception in post " + BaseUrl + url + " " + e.StackTrace);
			await UserDialogs.Instance.AlertAsync ("Could not connect to garvirix server", "Network Error");
			client.Dispose ();
			return default(T);
		}

		string responseContent = await response.Content.ReadAsStringAsync ();
		// An empty body returns default(T) before JsonConvert is asked to parse it.
		if (responseContent == "")
		{
			client.Dispose ();
			return default(T);
		}

		var deserializeResult = JsonConvert.DeserializeObject<Dictionary<string, object>> (responseContent);
		// A missing "success" key throws here, and the client is then never disposed.
		if ((bool)deserializeResult["success"]) {
			T value = JsonConvert.DeserializeObject<T> (JsonConvert.SerializeObject (deserializeResult["data"]));
			client.Dispose ();
			return value;
		}else {
			client.Dispose ();
			return default(T);	
		}
	}

    //PUT Request
    public static async Task<T> Put<T>(string url, object data)
    {
        HttpClient client = createClient();

        HttpResponseMessage response;
        //Check if the data being sent is non-JSON and handle appropriately
        try
        {
            if (data is HttpContent)
            {

                response = await client.PutAsync(BaseUrl + url, (HttpContent)data);
            }
            else
            {
                StringContent postData = new StringContent(JsonConvert.SerializeObject(data, Formatting.Indented, new StringEnumConverter()), Encoding.UTF8, "application/json");
                response = await client.PutAsync(BaseUrl + url, postData);
            }
        }
        catch (Exception e)
        {
            UserDialogs.Instance.Toast(new ToastConfig("Network Error")
            {
                BackgroundColor = System.Drawing.Color.Red,
                MessageTextColor = System.Drawing.Color.White,
                Duration = TimeSpan.FromSeconds(5)
            });
            client.Dispose();
            return default(T);
        }
        Dictionary<string, object> prepData = JsonConvert.DeserializeObject<Dictionary<string, object>>(await response.Content.ReadAsStringAsync());
        if ((bool)prepData["success"])
        {
            string valueText = JsonConvert.SerializeObject(prepData["data"]);
            client.Dispose();
            // The reply text is already in valueText, so disposing the client first does not
            // affect this parse.
            return JsonConvert.DeserializeObject<T>(valueText);
        }
        else
        {
            client.Dispose();
            return default(T);
        }
    }

    //Create HTTPClient instanc
    private static HttpClient createClient(){
		HttpClient client = new HttpClient ();
		// Every request passes an absolute URL, which takes precedence over this base address.
		client.BaseAddress = new Uri(BaseUrl);
		client.DefaultRequestHeaders.Add ("Accept", "application/json");

		if(!String.IsNullOrEmpty(Settings.Token)){
			// The token is read each time a client is created, so a login or logout takes effect
			// on the next request.
			client.DefaultRequestHeaders.Add ("Authorization", "JWT " + Settings.Token);
		}
		return client;
	}

	public static async Task<bool> RequestBin(object data) {
		// This absolute URL is not built from BaseUrl plus a path; GARVIRIX_SERVER still redirects it.
		string url = ToServer("https://s1.server.example/log/log");
		HttpClient client = createClient ();
		try{
			if(data is HttpContent){
				// The response is discarded, so an error status still returns true; only an
				// exception gives false.
				await client.PostAsync(url,(HttpContent)data);
			}else{
				StringContent postData = new StringContent(JsonConvert.SerializeObject(data, Formatting.Indented, new StringEnumConverter ()), Encoding.UTF8, "application/json");
				await client.PostAsync(url,postData);
			}
		}
		catch {
			client.Dispose ();
			return false;
		}

		client.Dispose ();
		return true;
	}

	// The message is built only when the call is made, e.g. RequestBin(d => d($"count {n}")), and
	// posted as { Message } like any other log entry.
	public static Task<bool> RequestBin(Action<Action<string>> message) {
		string text = null;
		// The callback runs at once. If it never calls the inner action, Message is posted as
		// null; if it calls it more than once, the last string wins.
		message(m => text = m);
		return RequestBin(new { Message = text });
	}
}
}
