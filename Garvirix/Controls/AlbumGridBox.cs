/*
 * Shows an album as a black tile with its cover image filling it and the title centred on top.
 * Each non-null Album clears the tile and rebuilds it, while a null Album is ignored and the
 * previous content stays. If the album has a cover id, the picture lookup and thumbnail loading
 * run off the UI thread, and the image and label are added later on the main thread. Without a
 * cover id, an image with no picture and the title are added at once. The _image field links each
 * background load to the rebuild that started it.
 */
using System;
using System.Threading.Tasks;
using Prism.Events;
using Garvirix.Models;
using Garvirix.Services.State;
using Xamarin.Forms;

namespace Garvirix.Controls
{
	public class AlbumGridBox : AbsoluteLayout
	{
		public static readonly BindableProperty AlbumProperty = BindableProperty.Create(
			"Album",
			typeof(Album),
			typeof(AlbumGridBox),
			null,
			propertyChanged: HandleAlbumChanged,
			defaultBindingMode: BindingMode.OneWay);

		public Album Album
		{
			get { return (Album)GetValue(AlbumProperty); }
			set { SetValue(AlbumProperty, value); }
		}

		/// <summary>
		/// Holds the image made by the latest Layout call, so a finished background load can tell
		/// whether its tile is still current.
		/// </summary>
		private Image _image;

		public AlbumGridBox()
		{
			BackgroundColor = Color.Black;
		}

		private static void HandleAlbumChanged(BindableObject bindable, object oldValue, object newValue)
		{
			AlbumGridBox control = (AlbumGridBox)bindable;
			if (newValue == null)
				return;

			control.OnAlbumChanged(oldValue, newValue);
		}

		private void OnAlbumChanged(object oldObj, object newObj)
		{
			Layout(newObj as Album);
		}

		private void Layout(Album alb)
		{
			Children.Clear();

			// A null PictureIds leaves the tile empty after the clear above.
			if (alb.PictureIds != null)
			{
				_image = new Image { Source = "", Aspect = Aspect.AspectFill };
				var picId = alb.CoverPhoto;
				// Guid.Empty means there is no cover, so the else branch shows the title without
				// waiting.
				if (picId != Guid.Empty)
				{
					// Captured so that the main-thread callback can compare it with _image after
					// any later rebuild.
					var image = _image;
					Task.Run(async () =>
					{
						var pic = await PictureProvider.GetPicture(picId);
						await pic.LoadThumbImageAsync();
						Device.BeginInvokeOnMainThread(() =>
						{
							// A later album change has rebuilt the tile with a newer image: this
							// fetch is stale and adds nothing.
							if (image != _image)
								return;
							_image.Source = pic.Source;
							// The proportional rectangle (0, 0, 1, 1) with All flags makes the
							// image, and the label added after it, fill the whole tile, with the
							// label drawn on top.
							Children.Add(_image, new Rectangle(0, 0, 1, 1), AbsoluteLayoutFlags.All);
							Children.Add(
							new Label
							{
								Text = alb.Title,
								TextColor = Color.White,
								FontSize = 12,
								HorizontalOptions = LayoutOptions.Center,
								VerticalOptions = LayoutOptions.Center
							},
							new Rectangle(0, 0, 1, 1), AbsoluteLayoutFlags.All);
						});
					});
				}
				else
				{
                    Children.Add(_image, new Rectangle(0, 0, 1, 1), AbsoluteLayoutFlags.All);
					Children.Add(
					new Label
					{
						Text = alb.Title,
						TextColor = Color.White,
						FontSize = 12,
						HorizontalOptions = LayoutOptions.Center,
						VerticalOptions = LayoutOptions.Center
					}, new Rectangle(0, 0, 1, 1), AbsoluteLayoutFlags.All);
				}
			}

		}
	}
}
