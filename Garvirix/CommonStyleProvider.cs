/*
 * Holds shared font sizes, font families and colors as statics. Init shrinks the font sizes on
 * Android, and the nested Colors structs map each color role to a private palette.
 */
using Garvirix.Helpers;
using Xamarin.Forms;

namespace Garvirix
{
    public class CommonStyleProvider
    {
        public static int HeroFontSize { get; private set; } = 32;
        public static int PrimaryHeaderFontSize { get; private set; } = 22;
        public static int SecondaryHeaderFontSize { get; private set; } = 18;
        public static int SubHeaderFontSize { get; private set; } = 14;
        public static int BodyFontSize { get; private set; } = 12;
        
        /// <summary>
        /// Device.OnPlatform takes the iOS, Android and Windows Phone values in that order, so iOS
        /// gets "Rational-Book", Android "Arial" and other platforms null.
        /// </summary>
        public static readonly string PrimaryFontFamily = Device.OnPlatform
            (
                "Rational-Book",
                "Arial",
                null
            );

        public static readonly string SecondaryFontFamily = Device.OnPlatform
            (
                "Rational-Thin",
                "Arial",
                null
            );

        /// <summary>
        /// Only has an effect on Android, where every size drops, for example the hero size from 32
        /// to 26 and the body size from 12 to 10; on other platforms the initial values stay.
        /// </summary>
        public static void Init()
        {
            if (Device.RuntimePlatform == Device.Android)
            {
                HeroFontSize = 26;
                PrimaryHeaderFontSize = 18;
                SecondaryHeaderFontSize = 14;
                SubHeaderFontSize = 12;
                BodyFontSize = 10;
            }
        }

        /// <summary>
        /// Not the same as Colors.OffWhite: this one is (248, 248, 248) and can be used outside
        /// this class.
        /// </summary>
        public static readonly Color OffWhite = Color.FromRgb(248, 248, 248);

        /// <summary>
        /// Inside this struct, Colors.OffWhite resolves to the private (224, 224, 224) palette
        /// entry, so Containers.Background uses that value and not the outer OffWhite.
        /// </summary>
        public struct Colors
        {
            public struct Typography
            {
                public static readonly Color Primary = Colors.White;
                public static readonly Color Secondary = Color.Black;
                public static readonly Color Azure = Colors.AzureBlue;
            }

            public struct Navigation
            {
                public static readonly Color Background = Colors.DarkGray;
            }

            public struct Containers
            {
                 public static readonly Color Background = Colors.OffWhite;
                 public static readonly Color AccentBackground = Colors.AccentBlue;
            }

            public struct Buttons
            {
                public static readonly Color Default = Colors.White;
                public static readonly Color Info = Colors.AccentBlue;
                public static readonly Color Success;
                public static readonly Color Error;
            }
            
            static readonly Color OffWhite = Color.FromRgb(224, 224, 224);
            static readonly Color Grey = Color.FromRgba(80, 80, 80, 50);
            static readonly Color White = Color.White;
            static readonly Color DarkGray = Color.FromRgb(33, 33, 33);
            static readonly Color AccentBlue = Color.FromRgb(0, 191, 176);
            static readonly Color AzureBlue = Color.FromRgb(50, 183, 228);

        }
        
    }

}
