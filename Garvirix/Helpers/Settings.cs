/*
 * Keeps the sign-in token and two notification strings in the settings store. Saving the token
 * also resets the default headers of the shared image loader's HTTP client.
 */
using Plugin.Settings;
using Plugin.Settings.Abstractions;
using FFImageLoading;
using Newtonsoft.Json;
using System.Collections.Generic;
using Garvirix.Models;
using Garvirix.ViewModels;

namespace Garvirix.Helpers
{
	public static class Settings
	{
		private static ISettings AppSettings
		{
			get
			{
				return CrossSettings.Current;
			}
		}

		#region Setting Constants

		private const string TokenKey = "token_key";
		private static readonly string TokenDefault = string.Empty;
		#endregion


		public static string Token
		{
			get
			{
				// An empty string comes back when no token has been saved.
				return AppSettings.GetValueOrDefault<string>(TokenKey, TokenDefault);
			}
			set
			{
				AppSettings.AddOrUpdateValue(TokenKey, value);
				// The image loader's Authorization header is dropped, and set again only for a
				// non-empty token, so an empty one leaves no header in place.
				ImageService.Instance.Config.HttpClient.DefaultRequestHeaders.Clear();
				if (!string.IsNullOrEmpty(value))
				{
					// The value is read back through the getter from the store just written, so
					// token "abc" gives the header "JWT abc".
					ImageService.Instance.Config.HttpClient.DefaultRequestHeaders.Add("Authorization", $"JWT {Settings.Token}");
                }
			}
		}

		public static string NotificationToken
		{
			get
			{
				// Unset keys read as an empty string here and below.
				return AppSettings.GetValueOrDefault<string>("NotificationToken", "");
			}
			set
			{
				AppSettings.AddOrUpdateValue<string>("NotificationToken", value);
			}
		}

		public static string NotificationUser
		{
			get
			{
				return AppSettings.GetValueOrDefault<string>("NotificationUser", "");
			}
			set
			{
				AppSettings.AddOrUpdateValue<string>("NotificationUser", value);
			}
		}
   }
}
