/*
 * Converts a bound value to one of two colours. Only a boxed true picks ColorIfTrue; false, null
 * or any value that is not a bool picks ColorIfFalse.
 */
using System;
using System.Globalization;
using Xamarin.Forms;

namespace Obbezo.Infraestructure.Converters
{
    /// <summary>
    /// The colours are bindable, so a page can take them from its resources.
    /// </summary>
    public class BoolToColorConverter : BindableObject, IValueConverter
    {
        /// <summary>
        /// Both colours stay at Color.Default until a page sets them.
        /// </summary>
        public static readonly BindableProperty ColorIfTrueProperty = BindableProperty.Create(nameof(ColorIfTrue), typeof(Color), typeof(BoolToColorConverter), Color.Default);
        public static readonly BindableProperty ColorIfFalseProperty = BindableProperty.Create(nameof(ColorIfFalse), typeof(Color), typeof(BoolToColorConverter), Color.Default);

        public Color ColorIfTrue
        {
            get => (Color)GetValue(ColorIfTrueProperty);
            set => SetValue(ColorIfTrueProperty, value);
        }

        public Color ColorIfFalse
        {
            get => (Color)GetValue(ColorIfFalseProperty);
            set => SetValue(ColorIfFalseProperty, value);
        }

        /// <summary>
        /// Example: the string "true" is not a bool, so it yields ColorIfFalse.
        /// </summary>
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture) => value is bool b && b ? ColorIfTrue : ColorIfFalse;

        /// <summary>
        /// A colour cannot be turned back into a flag, so two-way bindings throw here.
        /// </summary>
        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture) => throw new NotSupportedException();
    }
}
