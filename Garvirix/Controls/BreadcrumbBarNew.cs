/*
 * Renders a horizontal row of breadcrumbs from a bound ObservableStack and redraws whenever that
 * stack raises CollectionChanged. When the bound stack is replaced, the stored handler is removed
 * from the old stack before a new one is attached, so only the current stack drives redraws.
 * Titled crumbs become text buttons and the others become tappable images, with slashes between
 * them. Unlike BreadcrumbBar, no home crumb is added and a null stack clears the row. Spacing is
 * zeroed only on Android.
 */
using System;
using Garvirix.Models;
using Xamarin.Forms;

namespace Garvirix.Controls
{
	public class BreadcrumbBarNew : StackLayout
	{
		public static readonly BindableProperty BreadcrumbsProperty =
			BindableProperty.Create(
				"Breadcrumbs",
                typeof(ObservableStack<BreadcrumbBinding>),
				typeof(BreadcrumbBarNew),
				null,
				defaultBindingMode: BindingMode.OneWay,
				propertyChanged: HandleBindingPropertyChangedDelegate);

		public ObservableStack<BreadcrumbBinding> Breadcrumbs
		{
			get { return (ObservableStack<BreadcrumbBinding>)GetValue(BreadcrumbsProperty); }
			set { SetValue(BreadcrumbsProperty, value); }
		}

		public BreadcrumbBarNew()
		{
			Orientation = StackOrientation.Horizontal;
			if (Device.RuntimePlatform == Device.Android)
			{
				Spacing = 0;
			}
			Draw(Breadcrumbs);
		}

		// The redraw handler on the current stack, removed when the stack is replaced.
		System.Collections.Specialized.NotifyCollectionChangedEventHandler redraw;

		private static void HandleBindingPropertyChangedDelegate(BindableObject bindable, object oldValue, object newValue)
		{
			BreadcrumbBarNew control = (BreadcrumbBarNew)bindable;
			ObservableStack<BreadcrumbBinding> stack = (ObservableStack<BreadcrumbBinding>)newValue;
			// Removal uses the delegate stored when the old stack was attached; without this step
			// the old stack would keep redrawing this bar.
			if (oldValue != null)
				((ObservableStack<BreadcrumbBinding>)oldValue).CollectionChanged -= control.redraw;
			// A null stack clears the crumbs.
			control.Draw(stack);

			if (stack == null)
				return;

			//and when the items change on the items source...
			control.redraw = (object sender, System.Collections.Specialized.NotifyCollectionChangedEventArgs e) =>
			{
				control.Draw(stack);
			};
			stack.CollectionChanged += control.redraw;
		}

		public void Draw(ObservableStack<BreadcrumbBinding> crumbs)
		{
			Children.Clear();

			if (crumbs == null)
			{
				return;
			}

			int i = 1;
			foreach (var crumb in crumbs)
			{
				if (!string.IsNullOrEmpty(crumb.Title))
				{
					var btnCrumb = new TextButton
					{
						Text = crumb.Title,
						Command = crumb.Command
					};
					Children.Add(btnCrumb);
				}
				else
				{
					// The recognizer is on the image itself, so only the image's own bounds
					// respond to taps.
					Children.Add(new Image { Source = crumb.Icon,  GestureRecognizers = { new TapGestureRecognizer { Command = crumb.Command } } });
				}

				// Same separator rule as BreadcrumbBar: with Count 3, slashes follow only the
				// first and second crumbs.
				if (crumbs.Count > 1 && i < crumbs.Count)
					Children.Add(new Label
					{
						Text = "/",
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
