using System;
using System.Threading.Tasks;
using SkiaSharp;

namespace Obbezo.Infraestructure.Imaging
{
    /// <summary>
    /// Re-encodes a picture as JPEG at the given quality, scaling it down until the result fits in
    /// maxOutputSize bytes; null when the bytes are no picture.
    /// </summary>
    public class ImageResizer : IImageResizer
    {
        public Task<byte[]> Resize(byte[] imageData, long maxOutputSize, int compressionQuality) => Task.Run(() =>
        {
            using var bitmap = imageData == null ? null : SKBitmap.Decode(imageData);
            if (bitmap == null)
                return null;

            for (var scale = 1.0; ; )
            {
                var info = new SKImageInfo((int)(bitmap.Width * scale), (int)(bitmap.Height * scale));
                if (info.Width < 1 || info.Height < 1)
                    return null;

                using var scaled = scale < 1 ? bitmap.Resize(info, new SKSamplingOptions(SKFilterMode.Linear, SKMipmapMode.Linear)) : null;
                using var data = (scaled ?? bitmap).Encode(SKEncodedImageFormat.Jpeg, compressionQuality);
                if (data == null)
                    return null;
                if (data.Size <= maxOutputSize)
                    return data.ToArray();

                // The size goes with the area, so the next try aims just under the limit.
                scale *= Math.Min(0.9, Math.Sqrt((double)maxOutputSize / data.Size));
            }
        });
    }
}
