/*
 * A content page whose KeyboardHeight setter shrinks the page content to the page height minus the
 * keyboard height, or restores the full height when the value is 0 or less. The new frame is
 * applied at once through a zero-length layout animation, and setting an unchanged value does
 * nothing.
 */
using Xamarin.Forms;

namespace Garvirix.Controls
{
	public class KeyboardSizingAwareContainer : ContentPage
	{
		float keyboardHeight;
		double oldHeight = 100000f;

		public float KeyboardHeight {
			get { return keyboardHeight; }

			set {
				if (keyboardHeight != value) {
					keyboardHeight = value;

					var endFrame = Content.Bounds;

					if (keyboardHeight > 0) {
						endFrame.Height = Height - keyboardHeight - 0;                    
					} else {
						endFrame.Height = Height - 0;
					}

					Content.LayoutTo(endFrame, 0);

					oldHeight = endFrame.Height;
				}
			}
		}
	}
}
