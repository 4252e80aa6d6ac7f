/*
 * Lays out a horizontal row of breadcrumbs from a bound array, always led by a home crumb that
 * navigates to the home page. A crumb with a title becomes a text button, and one without becomes
 * a tappable icon. A slash label separates neighbouring crumbs. A null array leaves the existing
 * children untouched, so the constructor's Draw call does nothing while the property is still
 * null.
 */
using System;
using System.Linq;
using Garvirix.Models;
using Xamarin.Forms;

namespace Garvirix.Controls
{
	public class BreadcrumbBar : StackLayout
	{
		public static readonly BindableProperty BreadcrumbsProperty =
		BindableProperty.Create(
			"Breadcrumbs",
			typeof(BreadcrumbBinding[]),
			typeof(BreadcrumbBar),
			null,
			defaultBindingMode: BindingMode.OneWay,
			propertyChanged: HandleBindingPropertyChangedDelegate);

		public BreadcrumbBinding[] Breadcrumbs
		{
			get { return (BreadcrumbBinding[])GetValue(BreadcrumbsProperty); }
			set { SetValue(BreadcrumbsProperty, value); }
		}

		public BreadcrumbBar()
		{
			Orientation = StackOrientation.Horizontal;
			Spacing = 0;
			Draw(Breadcrumbs);
		}

		private static void HandleBindingPropertyChangedDelegate(BindableObject bindable, object oldValue, object newValue)
		{
			BreadcrumbBar control = (BreadcrumbBar)bindable;
			control.Draw((BreadcrumbBinding[])newValue);
		}

		public void Draw(BreadcrumbBinding[] crumbs)
		{
			if (crumbs == null)
			{
				return;
			}

			Children.Clear();

			// The home crumb goes into a copy, leaving the bound array unchanged; an empty array
			// still yields the home icon on its own.
			var copy = crumbs.ToList();
			copy.Insert(0, new BreadcrumbBinding { Icon = "Home_Navigation.png", Command = new Prism.Commands.DelegateCommand(async () => await App.Navigation.NavigateAsync("/Nav/HomePage")) });
			crumbs = copy.ToArray();

			int i = 1;

			foreach (var crumb in crumbs)
			{
				if (!string.IsNullOrEmpty(crumb.Title))
				{
					var btnCrumb = new TextButton
					{
						Text = crumb.Title,						
						Command = crumb.Command,
						Margin = new Thickness(0, 0, 0, 0),
						VerticalOptions = LayoutOptions.Center,
						HorizontalOptions = LayoutOptions.Start

					};
					Children.Add(btnCrumb);
				}
				else
				{

					// The tap recognizer sits on this 35 by 28 panel rather than on the 25 by 18
					// image inside it, so the whole panel responds to taps.
					var panel = new ContentView
					{
						WidthRequest = 35,
						HeightRequest = 28,
						VerticalOptions = LayoutOptions.Center,
						HorizontalOptions = LayoutOptions.Start
					};
					panel.GestureRecognizers.Add(new TapGestureRecognizer { Command = crumb.Command });
					panel.Content = new Image { Source = crumb.Icon, HeightRequest = 18, WidthRequest = 25, Aspect = Aspect.AspectFit, VerticalOptions = LayoutOptions.Center, HorizontalOptions = LayoutOptions.End};
					Children.Add(panel);
				}

				// i is the 1-based position, and a slash follows every crumb but the last. For
				// example, home plus two crumbs gives Length 3, so slashes follow positions 1 and
				// 2, producing home / A / B.
				if (crumbs.Length > 1 && i < crumbs.Length)
					Children.Add(new Label
					{
						Text = "/",
						Margin = 0,
						TextColor = Color.White,
						FontSize = CommonStyleProvider.BodyFontSize,
						VerticalOptions = LayoutOptions.Center,
						VerticalTextAlignment = TextAlignment.Center
					});

				++i;
			}
		}

	}

}
