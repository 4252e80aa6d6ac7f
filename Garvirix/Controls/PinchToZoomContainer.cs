/*
 * Lets the user zoom one content view with double-tap and pinch, and pan it while zoomed, all by
 * setting the content's Scale and Translation values. The handlers share currentScale: pinching
 * accumulates into it, and panning moves the content only while it is above 1. startScale weights
 * each pinch step and is set only when OnPinchUpdated sees a started gesture. The ActiveView
 * bindable property resets zoom and pan when it turns false, both in its setter and, for
 * binding-driven changes, through the change callback. OnPinchUpdated holds a separate
 * point-anchored zoom that keeps its own offsets in xOffset and yOffset.
 */
using System;
using MR.Gestures;
using Xamarin.Forms;
using Xamarin.Forms.Internals;

namespace Garvirix.Controls
{
    public class PinchToZoomContainer : MR.Gestures.ContentView
    {
        /// <summary>
        /// Zoom factor the handlers write to the content; 1 means unzoomed, and no path here lets
        /// it drop below 1.
        /// </summary>
        double currentScale = 1;
        /// <summary>
        /// xOffset and yOffset hold the translation saved when a pinch completes in OnPinchUpdated,
        /// and the next pinch starts its anchor maths from them.
        /// </summary>
        double xOffset = 0;
        double yOffset = 0;
        /// <summary>
        /// Scale captured when a pinch starts; each pinch step is multiplied by it, so zooming from
        /// 2 moves twice as fast as zooming from 1.
        /// </summary>
        private double startScale = 1;

        //This is the bindable property for setting the activeView from binding.
        public static readonly BindableProperty ActiveViewProperty = BindableProperty.Create(
                                                                         propertyName: "ActiveView",
                                                                         returnType: typeof(bool),
                                                                         declaringType: typeof(PinchToZoomContainer),
                                                                         defaultValue: default(bool),
                                                                         defaultBindingMode: BindingMode.TwoWay,
                                                                         propertyChanged: HandleActiveViewChanged);

        // Gestures seem to fire when the page loses focus. So we set it here and respond accordingly and reset the image
        public bool ActiveView
        {
            get { return (bool)GetValue(ActiveViewProperty); }
            set
            {
                // The reset runs before SetValue, so assigning false directly clears zoom and pan
                // even when the value is already false, a case in which Xamarin.Forms does not
                // raise the change callback.
                if (!value)
                {
                    Content.Scale = currentScale = 1;
                    Content.TranslationX = Content.TranslationY = 0;
                }

                SetValue(ActiveViewProperty, value);
            }
        }

        private static void HandleActiveViewChanged(BindableObject bindable, object oldValue, object newValue)
        {
            var container = (PinchToZoomContainer)bindable;
            // Guards the unboxing cast to bool below against a null new value.
            if (newValue == null)
            {
                return;
            }

            container.resetImage((bool)newValue);
        }

        /// <summary>
        /// Acts only when deactivating and the content is scaled. For example, isActive false with
        /// Scale 1.5 resets the scale to 1 and the translation to 0, while Scale 1 leaves any
        /// translation as it is.
        /// </summary>
        public void resetImage(bool isActive)
        {
            var scale = Content.Scale;

            if (!isActive && scale != 1)
            {
                Content.Scale = currentScale = 1;
                Content.TranslationX = Content.TranslationY = 0;
            }
        }

        public PinchToZoomContainer()
        {
            // Toggles between unzoomed and a fixed 1.5 zoom; any scale other than exactly 1, such
            // as 2.3 after a pinch, goes back to 1 and recentres.
            DoubleTapped += (s, e) =>
            {
                if (Content.Scale == 1)
                {
                    Content.Scale = currentScale = 1.5;
                }
                else
                {
                    Content.Scale = currentScale = 1;
                    Content.TranslationX = Content.TranslationY = 0;
                }
            };

            Pinching += (s, e) =>
            {
                // The amount DeltaScale exceeds 1, weighted by startScale, is added. For example,
                // currentScale 1.2, DeltaScale 1.1 and startScale 1 give 1.3. The floor of 1 then
                // stops zooming out below natural size.
                currentScale += (e.DeltaScale - 1) * startScale;
                currentScale = Math.Max(1, currentScale);

                Content.Scale = currentScale;
            };

            Panning += (s, e) =>
            {
                // The content pans only while it is zoomed; at scale 1 any translation is cleared,
                // so it stays in place.
                if (currentScale > 1)
                {
                    Content.TranslationX = Content.TranslationX + e.DeltaDistance.X;

                    Content.TranslationY = Content.TranslationY + e.DeltaDistance.Y;
                }
                else
                {
                    Content.TranslationX = Content.TranslationY = 0;
                }
            };

            Unfocused += (sender, e) =>
            {
                if (e.IsFocused)
                {
                    return;
                }
            };
        }

        /// <summary>
        /// A Xamarin.Forms pinch handler that zooms around the pinch point. Started records the
        /// scale and pins the anchor to the top-left, Running scales and translates, and Completed
        /// saves the translation for the next gesture.
        /// </summary>
        void OnPinchUpdated(object sender, PinchGestureUpdatedEventArgs e)
        {
            if (e.Status == GestureStatus.Started)
            {
                startScale = Content.Scale;
                // With the anchor at the top-left corner, scaling grows the content right and
                // down, which is what the translation maths below corrects for.
                Content.AnchorX = 0;
                Content.AnchorY = 0;
            }
            if (e.Status == GestureStatus.Running)
            {
                currentScale += (e.Scale - 1) * startScale;
                currentScale = Math.Max(1, currentScale);

                // Handle zoom on point
                var relativeX = (Content.X + xOffset) / Width;
                var widthRatio = Width / (Content.Width * startScale);
                var right = (e.ScaleOrigin.X - relativeX) * widthRatio;

                var relativeY = (Content.Y + yOffset) / Height;
                var heightRatio = Height / (Content.Height * startScale);
                var down = (e.ScaleOrigin.Y - relativeY) * heightRatio;

                // Shifts the content by the pinch point's share of the added size. For example,
                // Width and Content.Width 100, Content.X 0, xOffset 0, startScale 1, ScaleOrigin.X
                // 0.5 and a new scale of 1.5 give right 0.5 and fixX -25.
                var fixX = (xOffset - right * Content.Width * (currentScale - startScale));
                var fixY = (yOffset - down * Content.Height * (currentScale - startScale));

                // Translation stays between minus the extra size and 0; at scale 1.5 on width 100,
                // TranslationX is kept within -50 to 0.
                Content.TranslationX = fixX.Clamp(-Content.Width * (currentScale - 1), 0);
                Content.TranslationY = fixY.Clamp(-Content.Height * (currentScale - 1), 0);
                Content.Scale = currentScale;
            }
            if (e.Status == GestureStatus.Completed)
            {
                // Saved offsets become the base for the next pinch's relative position and fix
                // values.
                xOffset = Content.TranslationX;
                yOffset = Content.TranslationY;
            }
        }
    }
}
