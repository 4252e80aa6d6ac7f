/*
 * Shows a horizontally scrolling row of images, one per Picture in the bound Images list. Setting
 * Images to a non-null list queues a rebuild on the main thread. The rebuild clears the row, adds
 * an image bound to each Picture's Source, and starts that picture's web load in the background.
 * Only replacing the list triggers a rebuild; changes inside the same list are not observed, and
 * setting null leaves the current images in place.
 */
using System.Collections.Generic;
using Garvirix.Models;
using Xamarin.Forms;

namespace Garvirix.Controls
{
    public class AlbumImageCarousel : ScrollView
    {
        public static readonly BindableProperty ImagesProperty =
        BindableProperty.Create("Images", typeof(IList<Picture>), typeof(AlbumImageCarousel),
            default(IList<Picture>), BindingMode.OneWay,
            null, HandleImagesPropertyChanged);


        public IList<Picture> Images
        {
            get { return (IList<Picture>)GetValue(ImagesProperty); }
            set { SetValue(ImagesProperty, value); }
        }

        /// <summary>
        /// Horizontal row that holds the images; it is the scroll view's only content and is
        /// cleared on each rebuild.
        /// </summary>
        StackLayout stack;
        public AlbumImageCarousel()
        {
            stack = new StackLayout()
            {
                Orientation = StackOrientation.Horizontal
            };
            Content = stack;
        }

        static void HandleImagesPropertyChanged(BindableObject bindable, object oldValue, object newValue)
        {
            var target = (AlbumImageCarousel)bindable;

            if (newValue == null)
            {
                return;
            }
            
            // Rebuilding touches child views, so it is marshalled to the main thread even when the
            // property is set from another thread.
            Device.BeginInvokeOnMainThread(() => target.OnChanged(newValue));
        }
        void OnChanged(object newList)
        {
            Layout(newList as System.Collections.Generic.IList<Picture>);
        }

        void Layout(IList<Picture> list)
        {
            stack.Children.Clear();
            foreach (var pic in list)
            {
                FFImageLoading.Forms.CachedImage image = new FFImageLoading.Forms.CachedImage
                {
                    Source = "",
                    VerticalOptions = LayoutOptions.FillAndExpand,
                    HorizontalOptions = LayoutOptions.StartAndExpand
                };
                stack.Children.Add(image);
                // Binding to the Picture's Source path, instead of copying the value, lets the
                // image show a value that arrives after loading finishes, provided Picture reports
                // the change.
                image.SetBinding(FFImageLoading.Forms.CachedImage.SourceProperty, new Binding
                {
                    Source = pic,
                    Path = "Source"
                });
                // Each load runs on the thread pool and is not awaited, so the rebuild returns at
                // once while the pictures load.
                System.Threading.Tasks.Task.Run(async () =>
                {
                    await pic.LoadWebImageAsync();
                });
            }
        }
        
    }
}
