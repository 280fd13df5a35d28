/*
 * Yields true for any non-null bound value, even an empty string or false, so a view can show only
 * when something is set.
 */
using System;
using System.Globalization;
using Xamarin.Forms;

namespace Obbezo.Infraestructure.Converters
{
    public class TrueIfNotNullConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture) => value != null;

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture) => throw new NotSupportedException();
    }
}
