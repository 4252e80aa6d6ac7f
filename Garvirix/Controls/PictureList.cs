/*
 * A wrapping grid of square tiles built from a bound list of Picture items. Each tile is a
 * grayscale image that runs ItemSelectedCommand with its picture when tapped. A non-null,
 * non-empty list replaces all tiles, while a null or empty list leaves the existing tiles in
 * place. Thumbnails load in the background, and each tile's image is bound to its picture's Source
 * once loading finishes.
 */
using System;
using System.Threading.Tasks;
using FFImageLoading.Forms;
using FFImageLoading.Transformations;
using FFImageLoading.Work;
using Plugin.Share;
using Plugin.Share.Abstractions;
using Prism.Commands;
using Prism.Events;
using Garvirix.Models;
using Garvirix.Services.State;
using Xamarin.Forms;

namespace Garvirix.Controls
{
	public class PictureList : WrapLayout
	{
		public static readonly BindableProperty ItemsSourceProperty = BindableProperty.Create(
			"ItemsSource",
			typeof(System.Collections.IList),
			typeof(PictureList),
			null,
			BindingMode.TwoWay,
			null,
			propertyChanged: HandleBindingPropertyChangedDelegate);

		public System.Collections.IList ItemsSource
		{
			get { return (System.Collections.IList)GetValue(ItemsSourceProperty); }
			set { SetValue(ItemsSourceProperty, value); }
		}

		public static readonly BindableProperty ItemSelectedCommandProperty =
			BindableProperty.Create(
				"ItemSelectedCommand",
				typeof(DelegateCommand<Picture>),
				typeof(PictureList),
				null,
				BindingMode.OneWay);

		public DelegateCommand<Picture> ItemSelectedCommand
		{
			get { return (DelegateCommand<Picture>)GetValue(ItemSelectedCommandProperty); }
			set { SetValue(ItemSelectedCommandProperty, value); }
		}

		private static void HandleBindingPropertyChangedDelegate(BindableObject bindable, object oldValue, object newValue)
		{
			PictureList control = (PictureList)bindable;
			if (newValue == null)
				return;

			control.OnChanged(newValue);
		}

		private void OnChanged(object newList)
		{
			Layout(newList as System.Collections.IList);
		}

		private View MakePictureView(Picture picture)
		{
			var wrapperView = new AbsoluteLayout
			{
				HorizontalOptions = LayoutOptions.FillAndExpand,
				VerticalOptions = LayoutOptions.FillAndExpand
			};

			var background = new CachedImage
			{
				Source = "",
				BackgroundColor = Color.Black,
				Aspect = Aspect.AspectFill,
				DownsampleToViewSize = true,
				BitmapOptimizations = true,
				Transformations = new System.Collections.Generic.List<ITransformation>
				{
					new GrayscaleTransformation()
				}
			};

			// The proportional rectangle (0, 0, 1, 1) with All flags stretches the image over the
			// whole tile.
			wrapperView.Children.Add(background, new Rectangle(0, 0, 1, 1), AbsoluteLayoutFlags.All);

			// The thumbnail loads off the UI thread so building many tiles does not wait for image
			// loading; the binding is then set back on the main thread as the UI requires.
			Task.Run(async () =>
			{
				await picture.LoadThumbImageAsync();
				Device.BeginInvokeOnMainThread(() =>
					background.SetBinding(CachedImage.SourceProperty, new Binding { Source = picture, Path = "Source" }));
			});

			var tapGestureRecognizer = new TapGestureRecognizer();
			// The command is read at tap time, so a command bound after the tiles are built still
			// applies; a null command makes taps do nothing.
			tapGestureRecognizer.Tapped += (sender, e) =>
			{
				if (ItemSelectedCommand != null)
				{
					ItemSelectedCommand.Execute(picture);
				}
			};
			wrapperView.GestureRecognizers.Add(tapGestureRecognizer);

			return wrapperView;
		}

		private void Layout(System.Collections.IList list)
		{
			if (list == null || list.Count == 0)
			{
				return;
			}

			Children.Clear();

			// The tile size is a quarter of the current width with a floor of 100, computed once
			// per rebuild. For example, a Width of 480 gives 120; a Width of 300 gives 75, raised
			// to 100; and an unmeasured Width of -1 gives 100.
			var width = this.Width / 4.0f;

			width = Math.Max(width, 100);

			// The bound list must be an IList<Picture>, since the loop enumerates the result of
			// this cast.
			foreach (var picture in list as System.Collections.Generic.IList<Picture>)
			{
				var tile = MakePictureView(picture);
				tile.WidthRequest = width;
				tile.HeightRequest = width;
				Children.Add(tile);
			}
		}
	}
}
