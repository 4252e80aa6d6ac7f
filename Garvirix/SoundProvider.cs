/*
 * Keeps one sound clip per picture in LocalStorage at
 * Picture_{AudioId}/SoundFile{App.AudioFileExtension}. The clip comes either from downloading the
 * picture's AudioStreamUrl or from recording through the platform IAudioRecordingService.
 * CheckExists and GetSoundFile read that path, while DownloadSoundFile and the recording pair
 * write it. StartRecording must come before StopRecording because both use the one shared
 * recorder. BaseContactsService separately returns the device contacts sorted by last name.
 */
using PCLStorage;
using Garvirix;

using System;
using System.Linq;
using System.Threading.Tasks;
using Xamarin.Forms;
using Plugin.Permissions;
using Plugin.Permissions.Abstractions;
using Acr.UserDialogs;
using Akavache;
using System.Reactive.Linq;




using Newtonsoft.Json;
using Xamarin.Forms;
using System.Net.Http;
using System.IO;

namespace Garvirix
{
	public class SoundProvider
	{
		/// <summary>
		/// Resolved once when the class is first used, this recorder is shared by every recording
		/// call; it is whatever implementation DependencyService has registered for the platform.
		/// </summary>
		static IAudioRecordingService audioRecorder = DependencyService.Get<IAudioRecordingService> ();



		/// <summary>
		/// Returns true only when both the Picture_{AudioId} folder and its
		/// SoundFile{App.AudioFileExtension} file exist; a missing folder short-circuits before the
		/// file check.
		/// </summary>
		public static async Task<bool> CheckExists (Models.Picture pic)
		{ 
			var rootFolder = FileSystem.Current.LocalStorage; 

			if (await rootFolder.CheckExistsAsync ($"Picture_{pic.AudioId}") != ExistenceCheckResult.FolderExists)
				return false;

			var sfile = await (await rootFolder.GetFolderAsync ($"Picture_{pic.AudioId}")).CheckExistsAsync ($"SoundFile{App.AudioFileExtension}");


			return sfile == ExistenceCheckResult.FileExists;
		}

		/// <summary>
		/// Runs the same two checks as CheckExists but returns the file itself, or null when either
		/// the folder or the file is missing.
		/// </summary>
		public static async Task<PCLStorage.IFile> GetSoundFile (Models.Picture pic)
		{
			var rootFolder = FileSystem.Current.LocalStorage; 

			if (await rootFolder.CheckExistsAsync ($"Picture_{pic.AudioId}") != ExistenceCheckResult.FolderExists)
				return null;

			var folder = await rootFolder.GetFolderAsync ($"Picture_{pic.AudioId}");
			if (await folder.CheckExistsAsync ($"SoundFile{App.AudioFileExtension}") != ExistenceCheckResult.FileExists)
				return null;

			return await folder.GetFileAsync ($"SoundFile{App.AudioFileExtension}");
		}

		public static async Task DownloadSoundFile (Models.Picture pic)
		{
			// The bytes are fetched through the Akavache UserAccount cache before any folder work,
			// so a failed download leaves existing files untouched.
			var soundBytes = await BlobCache.UserAccount.DownloadUrl (NetworkProvider.ToServer(pic.AudioStreamUrl), TimeSpan.FromHours (1), null, true);

			IFolder rootFolder;
			// Both supported platforms use LocalStorage; any other platform logs and returns
			// without writing anything.
			switch (Device.RuntimePlatform) {
			case Device.iOS:
				rootFolder = FileSystem.Current.LocalStorage;
				break;
			case Device.Android:
				rootFolder = FileSystem.Current.LocalStorage; 
				break;
			default:
				Debug.error ("oof");
				return;
			}


			var folder = await rootFolder.CreateFolderAsync ($"Picture_{pic.AudioId}", CreationCollisionOption.OpenIfExists);

			// ReplaceExisting makes a new download overwrite an earlier clip at the same path,
			// including a recorded one.
			var soundFile = await folder.CreateFileAsync ($"SoundFile{App.AudioFileExtension}", CreationCollisionOption.ReplaceExisting);
			var outStream = await soundFile.OpenAsync (PCLStorage.FileAccess.ReadAndWrite);

			try {
				await outStream.WriteAsync (soundBytes, 0, soundBytes.Length);
			} finally {
				outStream.Dispose (); 
			}

			await Task.Delay(500);
		}


		public static async Task GetPermission ()
		{
			var micStatus = await CrossPermissions.Current.CheckPermissionStatusAsync (Permission.Microphone);
			var storageStatus = await CrossPermissions.Current.CheckPermissionStatusAsync (Permission.Storage);


			// When either permission is missing, both are requested together in one prompt.
			if ((micStatus != PermissionStatus.Granted) ||
				(storageStatus != PermissionStatus.Granted)) {
				var results = await CrossPermissions.Current.RequestPermissionsAsync (new [] { Permission.Microphone, Permission.Storage });
				micStatus = results [Permission.Microphone];
				storageStatus = results [Permission.Storage];
			}


    


		}
		public static async Task StartRecording (Models.Picture pic)
		{
			var micStatus = await CrossPermissions.Current.CheckPermissionStatusAsync (Permission.Microphone);
			var storageStatus = await CrossPermissions.Current.CheckPermissionStatusAsync (Permission.Storage);


			if ((micStatus != PermissionStatus.Granted) ||
			    (storageStatus != PermissionStatus.Granted)) {
				var results = await CrossPermissions.Current.RequestPermissionsAsync (new [] { Permission.Microphone, Permission.Storage });
				micStatus = results [Permission.Microphone];
				storageStatus = results [Permission.Storage];
			}

			// Recording starts only when both microphone and storage are granted after the
			// optional request; otherwise the user gets a Permission Denied alert.
			if (micStatus == PermissionStatus.Granted &&
			    storageStatus == PermissionStatus.Granted) {

				try {



					// OpenIfExists keeps an existing folder and its files, and the recorder is
					// given this folder's path together with the SoundFile name.
					var folder = await FileSystem.Current.LocalStorage.CreateFolderAsync ($"Picture_{pic.AudioId}", CreationCollisionOption.OpenIfExists);

					await audioRecorder.PrepareForRecording ();

					await audioRecorder.StartRecording (folder.Path, $"SoundFile{App.AudioFileExtension}");
				} catch (System.Exception e) {
					Acr.UserDialogs.UserDialogs.Instance.Alert ("Please check the app's permissions in settings", "Permission error");

				}


			} else {
				await Acr.UserDialogs.UserDialogs.Instance.AlertAsync ("Unable to record audio. Please check your system settings.", "Permission Denied");
			}
		}

		public static async Task StopRecording (Models.Picture pic)
		{
			try {

				switch (Device.RuntimePlatform) {
				// On iOS nothing is moved afterwards, so the clip is whatever the recorder wrote
				// for the path given in StartRecording.
				case Device.iOS:
					await audioRecorder.StopRecording ();
					break;
				case Device.Android:
					var filePath = await audioRecorder.StopRecording ();
					// An empty path from the recorder means there is nothing to move, so the
					// method ends here.
					if (filePath == string.Empty) {
						return;
					}
				
					var tempFile = await FileSystem.Current.GetFileFromPathAsync (filePath);
					var folder = await FileSystem.Current.LocalStorage.CreateFolderAsync ($"Picture_{pic.AudioId}", CreationCollisionOption.OpenIfExists);

					// The file the recorder returned is moved into the picture folder under the
					// SoundFile name, replacing any earlier clip.
					await tempFile.MoveAsync ($"{folder.Path}/SoundFile{App.AudioFileExtension}", NameCollisionOption.ReplaceExisting);
					await folder.GetFilesAsync ();


					break;
				}
			

			} catch (System.Exception e) {

			}
		}

	}
	public static class BaseContactsService{
		public static async Task<System.Collections.Generic.IList<Plugin.Contacts.Abstractions.Contact>> GetAllContacts()
		{

			System.Collections.Generic.List<Plugin.Contacts.Abstractions.Contact>  contacts = null;


			// If permission is denied the method returns null, the same result as when the plugin
			// reports no contact list.
			if (await Plugin.Contacts.CrossContacts.Current.RequestPermission())
			{
				Plugin.Contacts.CrossContacts.Current.PreferContactAggregation = false;//recommend setting to false unless you want the merged contact from ios.

				if (Plugin.Contacts.CrossContacts.Current.Contacts == null)
					return null; 


				contacts = Plugin.Contacts.CrossContacts.Current.Contacts.ToList();

				if (contacts != null)
				{
					// OrderBy uses the default string comparer, so contacts with a null LastName
					// come first.
					contacts = contacts.OrderBy(c => c.LastName).ToList();	
				}

		
			}

			return contacts;
		}


	}
}
