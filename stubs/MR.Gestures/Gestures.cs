// Stand-in for MR.Gestures: the gesture-aware controls and events the app uses. No licence key exists, so no gesture is ever delivered.
using System;

namespace MR.Gestures
{
    public class TapEventArgs : EventArgs { }

    public class PinchEventArgs : EventArgs
    {
        public double DeltaScale { get; }
    }

    public class PanEventArgs : EventArgs
    {
        public Xamarin.Forms.Point DeltaDistance { get; }
    }

    public class LongPressEventArgs : EventArgs
    {
        public LongPressEventArgs(Grid sender) { Sender = sender; }
        public Grid Sender { get; }
    }

    public class Grid : Xamarin.Forms.Grid
    {
        public static readonly Xamarin.Forms.BindableProperty LongPressingCommandParameterProperty =
            Xamarin.Forms.BindableProperty.Create(nameof(LongPressingCommandParameter), typeof(object), typeof(Grid));

        public object LongPressingCommandParameter
        {
            get => GetValue(LongPressingCommandParameterProperty);
            set => SetValue(LongPressingCommandParameterProperty, value);
        }

        public event EventHandler<LongPressEventArgs> LongPressing;
    }

    public class ContentView : Xamarin.Forms.ContentView
    {
        public event EventHandler<TapEventArgs> DoubleTapped;
        public event EventHandler<PinchEventArgs> Pinching;
        public event EventHandler<PanEventArgs> Panning;
    }

    public class Image : Xamarin.Forms.Image
    {
        public event EventHandler<TapEventArgs> DoubleTapped;
        public event EventHandler<PinchEventArgs> Pinching;
        public event EventHandler<PanEventArgs> Panning;
    }
}

namespace MR.Gestures.Android
{
    public static class Settings
    {
        // Gestures need a valid key; none exists, so the stand-in delivers none whatever is set.
        public static string LicenseKey { get; set; }
    }
}
