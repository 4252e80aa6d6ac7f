/*
 * Hosts a menu panel that slides down from above the top edge, sitting at y = -Height while hidden
 * and at y = 0 while open, with each slide taking 250 ms. menuShow records whether it is open,
 * animating makes button toggles ignore input while a slide runs, and recentY keeps the latest
 * drag offset. A pan on Grip drags the menu upward and then hides it or snaps it back open. App
 * messages and menu buttons reuse these paths, and most buttons then forward navigation to the
 * presented content's binding context.
 */
using System;

using Xamarin.Forms;

namespace Garvirix.Controls
{
	public partial class BaseTemplate : ContentView
	{
		public static readonly BindableProperty TemplateStyleProperty = BindableProperty.Create(
			"TemplateStyle", typeof(TemplateStyle), typeof(BaseTemplate), TemplateStyle.Transparent, BindingMode.TwoWay);
		public TemplateStyle TemplateStyle { 
			get { return (TemplateStyle)GetValue(TemplateStyleProperty); } 
			set { SetValue(TemplateStyleProperty, value); }
		}

		bool menuShow;
		bool animating;
		double recentY;




		public BaseTemplate()
		{
			InitializeComponent();
			TemplateStyle = TemplateStyle.Dark;

			Menu.BackgroundColor = Color.FromRgba(33, 33, 33, 224);
			Menu.Layout(new Rectangle(0, -Menu.Height, Menu.Width, Menu.Height));
			Menu.Opacity = 0;
			menuShow = false;
			animating = false;

			var panner = new PanGestureRecognizer();
			panner.PanUpdated += Panner_PanUpdated;
			Grip.GestureRecognizers.Add(panner);



			// Handle_Clicked toggles, so a "ShowMenu" message closes the menu if it is already
			// open.
			MessagingCenter.Subscribe<App>(this, "ShowMenu", obj => { Handle_Clicked(null, null); });
			MessagingCenter.Subscribe<App>(this, "HideMenu", obj => { HideMenuQuick(); });
		}

		public void ShowMenu() {
			Handle_Clicked(null, null);
		}

		protected override void OnPropertyChanged(string propertyName = null)
		{
			base.OnPropertyChanged(propertyName);


		}

		protected override void OnSizeAllocated(double width, double height)
		{
			base.OnSizeAllocated(width, height);

			if (TemplateStyle == TemplateStyle.Dark)
			{
				BackgroundColor = Color.Transparent;
			}
			else if (TemplateStyle == TemplateStyle.White) {
				BackgroundColor = Color.Transparent;
			}

			// Every re-layout parks the menu one full height above the top and hides it, so a size
			// change also closes the menu.
			Menu.Layout(new Rectangle(0, -Menu.Height, Menu.Width, Menu.Height));
			Menu.Opacity = 0;
			menuShow = false;
		}

		void Handle_Clicked(object sender, EventArgs e)
		{
			// Only this toggle checks the flag; pan and message paths start without it.
			if (animating){return;}
			if (menuShow)
			{
				//animate it in
				animating = true;
				Device.BeginInvokeOnMainThread(async () =>
				{
					await Menu.LayoutTo(new Rectangle(0, -Menu.Height, Menu.Width, Menu.Height), 250);
					animating = false;
					menuShow = false;
					Menu.Opacity = 0;
				});

			}
			else {
				//animate it out
				animating = true;
				Device.BeginInvokeOnMainThread(async () =>
				{
					// Opacity is raised before sliding so the panel is visible while it moves into
					// view.
					Menu.Opacity = 1;
					await Menu.LayoutTo(new Rectangle(0, 0, Menu.Width, Menu.Height), 250);
					animating = false;
					menuShow = true;
				});
			}
		}

		void Panner_PanUpdated(object sender, PanUpdatedEventArgs e)
		{
			switch (e.StatusType)
			{
				case GestureStatus.Running:
					// Clamping to 0 stops a downward drag from moving the menu below its open
					// position: TotalY 30 gives 0, while TotalY -80 gives -80.
					var ty = Math.Min(0, e.TotalY);
					recentY = ty;
					Menu.Layout(new Rectangle(0, 0 + ty, Menu.Width, Menu.Height));
					break;
				case GestureStatus.Completed:
				case GestureStatus.Canceled:
					// Only a completed upward drag past 50 hides the menu: -60 hides, while -30 or
					// any cancel snaps back open.
					if (e.StatusType == GestureStatus.Completed && recentY < -50)
					{
						animating = true;
						HideMenu();
					}
					else {
						animating = true;
						Device.BeginInvokeOnMainThread(async () =>
						{
							await Menu.LayoutTo(new Rectangle(0, 0, Menu.Width, Menu.Height), 250);
							animating = false;
							menuShow = true;
						});
					} break;
				case GestureStatus.Started:
					// Resetting here stops a gesture with no Running update from reusing the
					// previous drag's offset.
					recentY = 0; break;
			}
		}

		void HideMenu()
		{
			Device.BeginInvokeOnMainThread(async () =>
			{
				await Menu.LayoutTo(new Rectangle(0, -Menu.Height, Menu.Width, Menu.Height), 250);
				Menu.Opacity = 0;
				animating = false;
				menuShow = false;
			});
		}
		void HideMenuQuick()
		{
			// Hides by opacity only; the menu keeps its current position with no slide.
			Menu.Opacity = 0;
			animating = false;
			menuShow = false;
		}

		void Handle_Home(object sender, EventArgs e)
		{
			HideMenu();
			(Presenter.Content.BindingContext as IImplementsNavigationActions)?.NavigateHome();
		}
		void Handle_NewPhoto(object sender, EventArgs e)
		{
			HideMenu();
		}
		void Handle_Profile(object sender, EventArgs e)
		{
			HideMenu();
			(Presenter.Content.BindingContext as IImplementsNavigationActions)?.NavigateProfile();
		}
		void Handle_Invite(object sender, EventArgs e)
		{
			HideMenu();
			(Presenter.Content.BindingContext as IImplementsNavigationActions)?.NavigateInvite();
		}
		void Handle_Notifications(object sender, EventArgs e)
		{
			HideMenu();
			(Presenter.Content.BindingContext as IImplementsNavigationActions)?.NavigateNotifications();
		}

		void Handle_Friends(object sender, EventArgs e)
		{
            // Unlike the other buttons, these two leave the menu open and defer to
            // MenuTemplateController.
            MenuTemplateController.Handle_Friends();
		}
		void Handle_Logout(object sender, EventArgs e)
		{
            MenuTemplateController.Handle_Logout();
		}
	}
}
