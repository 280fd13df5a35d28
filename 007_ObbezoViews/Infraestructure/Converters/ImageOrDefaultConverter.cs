/*
 * Turns picture bytes into an image source that opens a fresh memory stream each time it is read.
 * It passes an image source through unchanged and otherwise falls back to DefaultImage.
 */
using System;
using System.Globalization;
using System.IO;
using Xamarin.Forms;

namespace Obbezo.Infraestructure.Converters
{
    /// <summary>
    /// Picture bytes or an image source; DefaultImage when there is neither.
    /// </summary>
    public class ImageOrDefaultConverter : IValueConverter
    {
        public ImageSource DefaultImage { get; set; }

        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // Empty bytes count as no picture.
            if (value is byte[] data && data.Length > 0)
                return ImageSource.FromStream(() => new MemoryStream(data));

            return value as ImageSource ?? DefaultImage;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture) => throw new NotSupportedException();
    }
}
