using CarouselView.FormsPlugin.Abstractions;
using System.Collections.ObjectModel;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Garvirix.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class MyImagesPage : ContentPage
    {
        ObservableCollection<ImageSource> Photos = new ObservableCollection<ImageSource>();
        
        public MyImagesPage()
        {
            InitializeComponent();
        }

        protected override void OnAppearing()
        {
            base.OnAppearing();

            // i runs from 1 to 9, giving nine picture URLs; each string converts implicitly to an
            // ImageSource. The list is refilled on each appearance, not appended to.
            Photos.Clear();
            for (int i = 1; i < 10; i++)
                Photos.Add($"http://lorempixel.com/400/800/sports/{i}/Pic{i}");

            myCarousel.ItemsSource = Photos;
            // Position is zero-based, so 5 opens on the sixth of the nine pictures.
            myCarousel.Position = 5;
            myCarousel.InterPageSpacing = 10;
            myCarousel.Orientation = CarouselViewOrientation.Horizontal;
        }
    }
}
