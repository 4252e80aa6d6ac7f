/*
 * Gives an image double-tap, pinch and pan zoom by transforming the image itself. The handlers
 * share currentScale: pinching accumulates into it with a floor of 1, and panning moves the image
 * only while it is above 1. startScale keeps its initial 1 because nothing here changes it, so
 * pinch steps are unweighted.
 */
using System;
using MR.Gestures;
using  FFImageLoading.Forms;
using Xamarin.Forms;
using Xamarin.Forms.Internals;

namespace Garvirix.Controls
{
    public class PinchToZoomImage : MR.Gestures.Image
    {
        double currentScale = 1;

        private double startScale = 1;

        public PinchToZoomImage()
        {
            base.DoubleTapped += OnDoubleTapped;

            base.Pinching += OnPinching;
            
            Panning += OnPanning;
        }

        void OnDoubleTapped(object sender, TapEventArgs e)
        {
            // Any scale other than exactly 1, including values left by pinching, returns to 1 and
            // clears the translation.
            if (Scale == 1)
            {
                Scale = currentScale = 1.5;
            }
            else
            {
                Scale = currentScale = 1;
                TranslationX = TranslationY = 0;
            }
        }

        void OnPinching(object sender, PinchEventArgs e)
        {
            // For example, currentScale 1.4 and DeltaScale 0.8 give 1.2; a further 0.7 would give
            // 0.9, which is raised to 1.
            currentScale += (e.DeltaScale - 1) * startScale;
            currentScale = Math.Max(1, currentScale);

            Scale = currentScale;
        }

        void OnPanning(object s, PanEventArgs e)
        {
            if (currentScale > 1)
            {
                // Each pan event adds its movement to the current translation, so the offsets
                // build up across events.
                TranslationX = TranslationX + e.DeltaDistance.X; 

                TranslationY = TranslationY + e.DeltaDistance.Y; 
            }
            else
            {
                TranslationX = TranslationY = 0;
            }
        }
    }
}
