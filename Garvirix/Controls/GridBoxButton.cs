/*
 * Builds a filled tile from a colored BoxView with a centered label stacked over it, and copies
 * each non-null Text value into that label through the property-changed callback.
 */
using Xamarin.Forms;

namespace Garvirix.Controls
{
	/// <summary>
	/// Tile with an info-colored background and centered white text from the Text property.
	/// </summary>
	public class GridBoxButton : AbsoluteLayout
	{
		public static readonly BindableProperty TextProperty = BindableProperty.Create(
			"Text",
			typeof(string),
			typeof(GridBoxButton),
			null,
			defaultBindingMode: BindingMode.OneWay,
			propertyChanged: HandleBindingPropertyChangedDelegate);

		public string Text
		{
			get { return (string)GetValue(TextProperty); }
			set { SetValue(TextProperty, value); }
		}

		private Label textLabel;

		public GridBoxButton()
		{
			HorizontalOptions = LayoutOptions.FillAndExpand;
			VerticalOptions = LayoutOptions.FillAndExpand;

			var background = new BoxView{ BackgroundColor = CommonStyleProvider.Colors.Buttons.Info};
			// Proportional bounds (0, 0, 1, 1) with AbsoluteLayoutFlags.All make each child cover
			// the whole tile; the background is added first so the label draws above it.
			Children.Add(background, new Rectangle(0, 0, 1, 1), AbsoluteLayoutFlags.All);
			// Text still holds its null default during construction, so the label starts empty
			// until the property is set.
			textLabel = new Label
			{
				Text = Text,
				TextColor = Color.White,
				FontSize = 14,
				HorizontalOptions = LayoutOptions.Center,
				VerticalOptions = LayoutOptions.Center
			};
			Children.Add(textLabel, new Rectangle(0, 0, 1, 1), AbsoluteLayoutFlags.All);
		}

		private static void HandleBindingPropertyChangedDelegate(BindableObject bindable, object oldValue, object newValue)
		{
			GridBoxButton control = (GridBoxButton)bindable;
			// Setting Text to null keeps the previous label text instead of clearing it.
			if (newValue == null)
				return;
			
			control.OnChanged(newValue);
		}

		private void OnChanged(object newObj)
		{
			textLabel.Text = newObj as string;
		}
	}
}
