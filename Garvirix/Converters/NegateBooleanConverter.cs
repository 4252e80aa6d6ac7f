/*
 * Returns the logical opposite of a boolean in both directions, so a binding can show the inverse
 * of a true/false property.
 */
using System;
using Xamarin.Forms;

namespace Garvirix.Converters
{
    public class NegateBooleanConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            // A null or non-boolean value makes this cast throw.
            return !((bool)value);
        }

        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            return !((bool)value);
        }
    }
}
