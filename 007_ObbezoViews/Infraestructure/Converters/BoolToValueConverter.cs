/*
 * Turns a flag into one of two values of type T. Only a boxed true selects ValueIfTrue, and
 * anything else selects ValueIfFalse.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using Xamarin.Forms;

namespace Obbezo.Infraestructure.Converters
{
    public class BoolToValueConverter<T> : IValueConverter
    {
        public T ValueIfTrue { get; set; }
        public T ValueIfFalse { get; set; }

        public object Convert(object value, Type targetType, object parameter, CultureInfo culture) => value is bool b && b ? ValueIfTrue : ValueIfFalse;

        /// <summary>
        /// When both values are equal, converting either one back gives true.
        /// </summary>
        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture) => value is T t && EqualityComparer<T>.Default.Equals(t, ValueIfTrue);
    }
}
