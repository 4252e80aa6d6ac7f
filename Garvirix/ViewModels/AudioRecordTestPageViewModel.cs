/*
 * Test screen for the platform audio services. Start records to recording.wav in a local "tmp"
 * folder, and Stop ends the recording and keeps the value it returns. Play downloads a fixed sound
 * file, loads it and plays it.
 */
using Prism.Commands;
using Prism.Mvvm;
using System;
using Xamarin.Forms;
using PCLStorage;
using Acr.UserDialogs;
using Garvirix.Models;

namespace Garvirix.ViewModels
{
	public class AudioRecordTestPageViewModel : BindableBase
	{
		
		public DelegateCommand Start { get; private set; }
		public DelegateCommand Stop { get; private set; }
		public DelegateCommand Play { get; private set; }

		string url;

		public AudioRecordTestPageViewModel()
		{
			IAudioRecordingService recorder = DependencyService.Get<IAudioRecordingService>();
			IAudioPlaybackService player = DependencyService.Get<IAudioPlaybackService>();

			Start = new DelegateCommand(async () =>
			{
				// OpenIfExists reuses the folder on later runs, and recording starts only when the
				// recorder reports it is ready.
				var tempFolder = await FileSystem.Current.LocalStorage.CreateFolderAsync("tmp", CreationCollisionOption.OpenIfExists);
				if (await recorder.PrepareForRecording())
					await recorder.StartRecording(tempFolder.Path, "recording.wav");
			});

			Stop = new DelegateCommand(async () =>
			{
				url = await recorder.StopRecording();
			});

			Play = new DelegateCommand(async () =>
			{
				UserDialogs.Instance.ShowLoading("Downloading");
				// A new Guid each time, so each download is stored under its own id; the file name
				// suffix comes from App.AudioFileExtension.
				var pic = new Picture
				{
					Id = Guid.NewGuid(),
					AudioStreamUrl = "https://media.photo-albums.example/5b27b88a-38ef-4f3d-9c85-9dabd7c05c1f" + App.AudioFileExtension
				};

				// Download, then load, then play: the player needs the local path in
				// pic.SoundFile, which exists only after both earlier steps.
				await SoundProvider.DownloadSoundFile(pic);
                await pic.LoadSoundFileAsync();
				UserDialogs.Instance.HideLoading();

				await player.Play(pic.SoundFile.Path);
			});
		}
	}
}
