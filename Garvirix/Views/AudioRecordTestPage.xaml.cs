/*
 * Code-behind for a Xamarin.Forms page whose constructor only builds the controls from its
 * compiled XAML.
 */
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Garvirix.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class AudioRecordTestPage : ContentPage
    {
        public AudioRecordTestPage()
        {
            InitializeComponent();
        }
    }
}
