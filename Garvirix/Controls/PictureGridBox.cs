/*
 * An image with a black background and aspect-fill that shows the Source of the bound Picture.
 * Each non-null Picture replaces the Source, while a null Picture is ignored and the last image
 * stays visible. The Source is copied once at that moment rather than bound, so later changes to
 * the picture's Source are not followed here.
 */
using FFImageLoading.Forms;
using Prism.Events;
using Garvirix.Models;
using Garvirix.Services.State;
using Xamarin.Forms;

namespace Garvirix.Controls
{
	public class PictureGridBox : Image
	{
		public static readonly BindableProperty PictureProperty = BindableProperty.Create(
			"Picture",
			typeof(Picture),
			typeof(PictureGridBox),
			null,
			propertyChanged: HandleBindingPropertyChangedDelegate,
			defaultBindingMode: BindingMode.OneWay);

		public Picture Picture
		{
			get { return (Picture)GetValue(PictureProperty); }
			set { SetValue(PictureProperty, value); }
		}

		public PictureGridBox()
		{
			BackgroundColor = Color.Black;
			Aspect = Aspect.AspectFill;
		}

		private static void HandleBindingPropertyChangedDelegate(BindableObject bindable, object oldValue, object newValue)
		{
			PictureGridBox control = (PictureGridBox)bindable;
			if (newValue == null)
				return;

			control.OnChanged(newValue);
		}

		private void OnChanged(object newObj)
		{
			Layout(newObj as Picture);
		}

		private void Layout(Picture pic)
        {			
			Source = pic.Source;
			
		}
	}
}
