/*
 * Lays out albums as a four-column grid of square tiles, optionally ending with an "Add New Album"
 * tile, and turns taps into the bound commands. Assigning ItemsSource unhooks the old list, hooks
 * collection events on the new one and queues a full rebuild on the main thread; each later
 * collection event queues another full rebuild. A rebuild clears all rows and children, then
 * places album tiles left to right and top to bottom. Each tile shows the album title over a
 * grayscale cover, fetched asynchronously from the album's first picture id.
 */
using System;
using System.Collections;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.Linq;
using Prism.Commands;
using Garvirix.Models;
using Xamarin.Forms;

namespace Garvirix.Controls
{
    public class AlbumList : Grid
    {
        /// <summary>
        /// Only this property has a change callback, so changing ShouldShowAddAlbum or the commands
        /// takes effect only at the next rebuild.
        /// </summary>
        public static readonly BindableProperty ItemsSourceProperty = BindableProperty.Create(nameof(ItemsSource), typeof(IList), typeof(AlbumList), null, BindingMode.OneWay, null, OnItemsChanged);
        public static readonly BindableProperty ShouldShowAddAlbumProperty = BindableProperty.Create(nameof(ShouldShowAddAlbum), typeof(bool), typeof(AlbumList), false, BindingMode.OneWay, null);
        public static readonly BindableProperty ItemSelectedCommandProperty = BindableProperty.Create(nameof(ItemSelectedCommand), typeof(DelegateCommand<Album>), typeof(AlbumList), null, BindingMode.OneWay, null);
        public static readonly BindableProperty AddAlbumCommandProperty = BindableProperty.Create(nameof(AddAlbumCommand), typeof(DelegateCommand), typeof(AlbumList), null, BindingMode.OneWay, null);


        public IList ItemsSource
        {
            get => (ObservableCollection<Album>)GetValue(ItemsSourceProperty);
            set => SetValue(ItemsSourceProperty, value);
        }

        public bool ShouldShowAddAlbum
        {
            get => (bool)GetValue(ShouldShowAddAlbumProperty);
            set => SetValue(ShouldShowAddAlbumProperty, value);
        }

        public DelegateCommand<Album> ItemSelectedCommand
        {
            get => (DelegateCommand<Album>)GetValue(ItemSelectedCommandProperty);
            set => SetValue(ItemSelectedCommandProperty, value);
        }

        public DelegateCommand AddAlbumCommand
        {
            get => (DelegateCommand)GetValue(AddAlbumCommandProperty);
            set => SetValue(AddAlbumCommandProperty, value);
        }

        public AlbumList()
        {
            ColumnSpacing = 0;
            RowSpacing = 0;
            // Four equal star columns; Layout fills exactly four cells per row.
            ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) });
            ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) });
            ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) });
            ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) });
        }

        // The rebuild handler on the current list, removed when the list is replaced.
        NotifyCollectionChangedEventHandler rebuild;

        static void OnItemsChanged(BindableObject bindable, object oldValue, object newValue)
        {
            var control = (AlbumList)bindable;
            if (oldValue is INotifyCollectionChanged old)
                old.CollectionChanged -= control.rebuild;
            // Every collection event (add, remove, replace, reset) queues a rebuild.
            if (newValue is INotifyCollectionChanged observable)
            {
                // The handler captures newValue and rebuilds from that whole list whatever event
                // fired, so no event is applied incrementally.
                control.rebuild = (sender, args) =>
                {
                    Device.BeginInvokeOnMainThread(() => control.OnChanged(newValue));
                };
                observable.CollectionChanged += control.rebuild;
            }
            // A null list only detaches the old handler; the existing tiles stay until a new list
            // is set.
            if (newValue == null)
            {
                return;
            }
            // Initial build for the new list, queued on the main thread like the event-driven
            // rebuilds.
            Device.BeginInvokeOnMainThread(() => control.OnChanged(newValue));
        }

        void OnChanged(object newList)
        {
            Layout(newList as System.Collections.IList);
        }

        /// <summary>
        /// Measuring and child layout are left to Grid unchanged.
        /// </summary>
        protected override SizeRequest OnMeasure(double widthConstraint, double heightConstraint)
        {
            return base.OnMeasure(widthConstraint, heightConstraint);
        }

        protected override void LayoutChildren(double x, double y, double width, double height)
        {
            base.LayoutChildren(x, y, width, height);
        }


        /// <summary>
        /// Builds the add tile: a colored box filling the cell with a centered label on top; a tap
        /// runs AddAlbumCommand if one is bound.
        /// </summary>
        View MakeAddView()
        {
            AbsoluteLayout layout = new AbsoluteLayout
            {
                HorizontalOptions = LayoutOptions.FillAndExpand,
                VerticalOptions = LayoutOptions.FillAndExpand
            };

            View background = new BoxView
            {
                BackgroundColor = CommonStyleProvider.Colors.Buttons.Info
            };
            // The proportional rectangle (0,0,1,1) with AbsoluteLayoutFlags.All stretches the
            // child over the whole tile; the label uses the same bounds and sits above the box
            // because it is added later.
            layout.Children.Add(background, new Rectangle(0, 0, 1, 1), AbsoluteLayoutFlags.All);

            Label nameLabel = new Label
            {
                Text = "Add New Album",
                TextColor = Color.White,
                FontSize = 12,
                HorizontalOptions = LayoutOptions.Center,
                VerticalOptions = LayoutOptions.Center
            };
            layout.Children.Add(nameLabel, new Rectangle(0, 0, 1, 1), AbsoluteLayoutFlags.All);

            TapGestureRecognizer tapGestureRecognizer = new TapGestureRecognizer();
            tapGestureRecognizer.Tapped += (sender, e) =>
            {
                AddAlbumCommand?.Execute();
            };
            layout.GestureRecognizers.Add(tapGestureRecognizer);
            return layout;
        }

        /// <summary>
        /// Builds one album tile; a tap passes this album to ItemSelectedCommand if one is bound.
        /// </summary>
        View MakeAlbumView(Album album)
        {
            AbsoluteLayout layout = new AbsoluteLayout
            {
                HorizontalOptions = LayoutOptions.FillAndExpand,
                VerticalOptions = LayoutOptions.FillAndExpand
            };
            // Only the first picture id is used for the cover image; an album without pictures
            // has none.
            Guid picId = album.PictureIds?.FirstOrDefault() ?? Guid.Empty;
            // Starts with an empty source on a black background, so the tile stays black until a
            // cover is bound; the grayscale transformation applies to whatever image is bound
            // later.
            var background = new FFImageLoading.Forms.CachedImage
            {
                Source = "",
                DownsampleToViewSize = true,
                BackgroundColor = Color.Black,
                Aspect = Aspect.AspectFill,
                BitmapOptimizations = true,
                Transformations = new System.Collections.Generic.List<FFImageLoading.Work.ITransformation>
                                {
                                    new FFImageLoading.Transformations.GrayscaleTransformation(),
                                }
            };
            layout.Children.Add(background, new Rectangle(0, 0, 1, 1), AbsoluteLayoutFlags.All);
            if (picId != Guid.Empty)
            {
                // The picture lookup is awaited inside the queued main-thread callback, so
                // building the tile does not wait for it; the binding is set only once the Picture
                // is obtained, and then the thumbnail load starts.
                Device.BeginInvokeOnMainThread(async () =>
                {
                    Picture picture = await PictureProvider.GetPicture(picId);
                    background.SetBinding(FFImageLoading.Forms.CachedImage.SourceProperty, new Binding
                    {
                        Source = picture,
                        Path = "Source"
                    });
                    await picture.LoadThumbImageAsync();
                });
            }

            Label nameLabel = new Label
            {
                Text = album.Title,
                TextColor = Color.White,
                FontSize = 12,
                HorizontalOptions = LayoutOptions.Center,
                VerticalOptions = LayoutOptions.Center
            };
            layout.Children.Add(nameLabel, new Rectangle(0, 0, 1, 1), AbsoluteLayoutFlags.All);

            TapGestureRecognizer tapGestureRecognizer = new TapGestureRecognizer();
            tapGestureRecognizer.Tapped += (sender, e) =>
            {
                ItemSelectedCommand?.Execute(album);
            };
            layout.GestureRecognizers.Add(tapGestureRecognizer);
            return layout;
        }

        /// <summary>
        /// Rebuilds the grid from scratch. Example with ShouldShowAddAlbum true: 4 albums give
        /// numRows = ceil(5/4) = 2. Row 0 holds the four albums; row 1 is added, its column 0 finds
        /// no album and gets the add tile, and the loops stop. With 3 albums the add tile lands in
        /// column 3 of row 0, and only one row is created. An empty list gives one row holding only
        /// the add tile, or an empty row when the flag is false.
        /// </summary>
        void Layout(IList list)
        {
            Children.Clear();
            RowDefinitions.Clear();
            // Tiles are square: each row's height is a quarter of the current width, but at least
            // 100. The minimum also applies while Width is still -1, before the grid has been
            // sized.
            double width = Width / 4;
            width = Math.Max(width, 100);

            var albums = list as System.Collections.Generic.IList<Album>;
            int numRows = (int)Math.Ceiling((list.Count + 1) / 4f);
            bool addAdded = false;
            int albumCount = 0;
            bool done = false;
            for (int i = 0; i <= numRows; i++)
            {
                RowDefinitions.Add(new RowDefinition
                {
                    Height = new GridLength(width, GridUnitType.Absolute)
                });
                for (int j = 0; j < 4; j++)
                {
                    // Skip(albumCount).FirstOrDefault() yields the next unplaced album, or null
                    // once all have been placed; a null entry inside the list also stops placement
                    // there.
                    Album album = albums.Skip(albumCount).FirstOrDefault();
                    if (album == null)
                    {
                        // addAdded limits the add tile to a single instance, placed in the cell
                        // right after the last album.
                        if (!addAdded && ShouldShowAddAlbum)
                        {
                            addAdded = true;
                            Children.Add(MakeAddView(), j, i);
                        }
                        // done breaks out of both loops, so no rows are added after the last
                        // album.
                        done = true;
                        break;
                    }
                    Children.Add(MakeAlbumView(album), j, i);
                    albumCount++;
                }
                if (done) { break; }
            }
        }
    }
}
