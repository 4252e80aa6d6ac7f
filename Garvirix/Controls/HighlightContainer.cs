/*
 * A padded content view that switches its background to HighlightBackground while IsHighlighted is
 * true and restores the earlier background when it turns false. HighlightBackground starts as the
 * shared accent background colour and can be overridden or bound. Draw runs only when
 * IsHighlighted changes value, so the initial false does not touch the background.
 */
using Xamarin.Forms;

namespace Garvirix.Controls
{
	public class HighlightContainer : ContentView
	{
		public static readonly BindableProperty HighlightBackgroundProperty = BindableProperty.Create(
			"HighlightBackground",
			typeof(Color),
			typeof(HighlightContainer),
			default(Color),
			defaultBindingMode: BindingMode.OneWay);

		public Color HighlightBackground
		{
			get { return (Color)GetValue(HighlightBackgroundProperty); }
			set { SetValue(HighlightBackgroundProperty, value); }
		}

		public static readonly BindableProperty IsHighlightedProperty = BindableProperty.Create(
			"IsHighlighted",
			typeof(bool),
			typeof(HighlightContainer),
			false,
			defaultBindingMode: BindingMode.OneWay,
			propertyChanged: HandleBindingPropertyChangedDelegate);

		public bool IsHighlighted
		{
			get { return (bool)GetValue(IsHighlightedProperty); }
			set { SetValue(IsHighlightedProperty, value); }
		}

		private Color originBackground;

		public HighlightContainer()
		{
			// The background at construction time; highlighting replaces it with the background
			// in place then.
			originBackground = BackgroundColor;

			HighlightBackground = CommonStyleProvider.Colors.Containers.AccentBackground;
			Padding = 5;
		}

		private static void HandleBindingPropertyChangedDelegate(BindableObject bindable, object oldValue, object newValue)
		{
			var control = (HighlightContainer)bindable;

			if (newValue == null)
				return;

			// Draw receives the new value: true saves the current background and applies the
			// highlight, and false puts the saved one back.
			control.Draw((bool)newValue);
		}

		private void Draw(bool isHighlighted)
		{
			if (isHighlighted)
			{
				// The background set by markup, a style or a binding is kept; unhighlighting
				// returns to it.
				originBackground = BackgroundColor;
				BackgroundColor = HighlightBackground;
			} else
			{
				BackgroundColor = originBackground;
			}
		}
	}
}
