// Stands in for the phone's camera (001's CameraStreamRenderer): `show FILE` holds a picture up to
// it. Every CameraStreamView on screen gets it as its frame: the pixels are read with StbImageSharp,
// a QR code in them is decoded with ZXing.Net and delivered through the view's OnQRReading, and a
// photo capture returns the file's bytes.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using SolviTro.Components.CameraStream.Controls;
using StbImageSharp;
using Xamarin.Forms;
using ZXing;

namespace Stubs.Host
{
    public class HostCamera : ICameraStreamViewImpl
    {
        static byte[] picture;

        readonly CameraStreamView view;

        HostCamera(CameraStreamView view)
        {
            this.view = view;
        }

        public bool Pause { get; set; }
        public int CameraCount => 1;
        public bool FlashAvailable => false;

        public Task<byte[]> CaptureJpeg(bool correctMirror)
        {
            if (picture == null) return Task.FromResult(new byte[0]);
            view.Paused = true;
            return Task.FromResult(picture);
        }

        /// <summary>
        ///     Holds the picture in FILE up to the camera; the task ends when every view on screen has handled its reading
        ///     (wait for it off the main loop).
        /// </summary>
        public static Task Show(string file)
        {
            var bytes = File.ReadAllBytes(file);
            var image = ImageResult.FromMemory(bytes, ColorComponents.RedGreenBlueAlpha);
            var reader = new BarcodeReaderGeneric();
            reader.Options.PossibleFormats = new[] { BarcodeFormat.QR_CODE };
            reader.Options.TryHarder = true;
            var qr = reader.Decode(new RGBLuminanceSource(image.Data, image.Width, image.Height, RGBLuminanceSource.BitmapFormat.RGBA32))?.Text;
            picture = bytes;
            return Task.WhenAll(HostPlatform.Loop.Invoke(() => Attach(HostPlatform.VisiblePage)).Select(camera => camera.OnFrame(qr)));
        }

        /// <summary>
        ///     Becomes the Renderer of each CameraStreamView shown under root.
        /// </summary>
        public static List<HostCamera> Attach(Element root)
        {
            return OnScreen(root).OfType<CameraStreamView>().Select(view =>
            {
                if (!(view.Renderer is HostCamera))
                {
                    view.Renderer = new HostCamera(view);
                    view.OnCameraChanged();
                }
                return (HostCamera) view.Renderer;
            }).ToList();
        }

        static IEnumerable<Element> OnScreen(Element element)
        {
            if (element == null || element is VisualElement visual && !visual.IsVisible)
                return Enumerable.Empty<Element>();
            return new[] { element }.Concat(((IElementController) element).LogicalChildren.SelectMany(OnScreen));
        }

        Task OnFrame(string qr)
        {
            if (qr == null || !view.QREnabled || view.Paused || view.OnQRReading == null)
                return Task.CompletedTask;
            var reading = new QRReading(qr);
            var handled = new TaskCompletionSource<bool>();
            Device.BeginInvokeOnMainThread(async () =>
            {
                try
                {
                    await view.OnQRReading(reading);
                    handled.SetResult(true);
                }
                catch (Exception e)
                {
                    handled.SetException(e);
                }
            });
            return handled.Task;
        }

        class QRReading : IQRReading
        {
            public string DisplayText { get; }
            public DateTime Timestamp { get; } = DateTime.UtcNow;

            public QRReading(string displayText)
            {
                DisplayText = displayText;
            }
        }
    }
}
