using Garvirix.Controls;
using Xamarin.Forms;
namespace Garvirix.Views
{
    //* Adds a master detail page to the project
    public partial class GarvirixRootPage : MasterDetailPage
    {
        /** This is the constructor method of our main page.
         * In order to get our master detail page to run, we need to setup the master section.
         * Second, We will subscribe to the toggle commands
         */
        public GarvirixRootPage()
        {
            InitializeComponent();
            NavigationPage.SetHasNavigationBar(this, false);
            // Swipe gestures are disabled, so the menu only opens and closes through the toggle
            // messages handled below.
            IsGestureEnabled = false;

            // Listen to toggle commands to open and close the menu
            MessagingCenter.Subscribe<PrimaryTemplate>(this, "TogglePresentation", obj =>
            {
                // Each message flips the current state, so the same toggle both opens and closes
                // the menu.
                IsPresented = !IsPresented;
            });
            // Pages using either control template can send the toggle, so both senders are
            // subscribed.
            MessagingCenter.Subscribe<TransparentTemplate>(this, "TogglePresentation", obj =>
            {
                IsPresented = !IsPresented;
            });
        }
    }
}
