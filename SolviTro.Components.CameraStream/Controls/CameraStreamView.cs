/*
 * Cross-platform camera control. Bindable properties hold facing, preview mode, flash, pause, QR
 * decoding and mirror settings, while the platform renderer stored in Renderer opens the camera
 * and captures. Pausing is forwarded to the renderer as it changes. Camera count and flash
 * availability are read from the renderer and announced again when it reports an open camera.
 * Commands toggle flash and facing, and CaptureJpeg asks the renderer for a JPEG.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using System.Windows.Input;
using Xamarin.Forms;

namespace SolviTro.Components.CameraStream.Controls
{
    /// <summary>
    ///     Camera preview with optional QR decoding. The platform renderer sets itself as <see cref="Renderer"/>
    ///     and calls <see cref="OnCameraChanged"/> once a camera is open.
    /// </summary>
    public class CameraStreamView : View, ICameraStreamView
    {
        public static readonly BindableProperty CameraFacingProperty = BindableProperty.Create(nameof(CameraFacing), typeof(CameraFacing), typeof(CameraStreamView), CameraFacing.Back);

        public static readonly BindableProperty PreviewModeProperty = BindableProperty.Create(nameof(PreviewMode), typeof(CameraPreviewMode), typeof(CameraStreamView), CameraPreviewMode.Fill);

        /// <summary>
        /// FlashIcon is computed from FlashOn, so a change raises FlashIcon's notification and
        /// bound icons refresh.
        /// </summary>
        public static readonly BindableProperty FlashOnProperty = BindableProperty.Create(nameof(FlashOn), typeof(bool), typeof(CameraStreamView), false,
            propertyChanged: (b, o, n) => ((CameraStreamView) b).OnPropertyChanged(nameof(FlashIcon)));

        public static readonly BindableProperty QREnabledProperty = BindableProperty.Create(nameof(QREnabled), typeof(bool), typeof(CameraStreamView), true);

        public static readonly BindableProperty PausedProperty = BindableProperty.Create(nameof(Paused), typeof(bool), typeof(CameraStreamView), false,
            propertyChanged: (b, o, n) =>
            {
                // This callback only forwards to a renderer already attached; with none, the value
                // is just stored.
                if (((CameraStreamView) b).Renderer is ICameraStreamViewImpl renderer)
                    renderer.Pause = (bool) n;
            });

        public static readonly BindableProperty CorrectMirrorProperty = BindableProperty.Create(nameof(CorrectMirror), typeof(bool), typeof(CameraStreamView), false);

        public CameraStreamView()
        {
            ToggleFlash = new Command(() => FlashOn = !FlashOn);
            // Any facing other than Front, including Back and its alias Rear, switches to Front.
            ToggleCamera = new Command(() => CameraFacing = CameraFacing == CameraFacing.Front ? CameraFacing.Back : CameraFacing.Front);
        }

        public CameraFacing CameraFacing
        {
            get => (CameraFacing) GetValue(CameraFacingProperty);
            set => SetValue(CameraFacingProperty, value);
        }

        public CameraPreviewMode PreviewMode
        {
            get => (CameraPreviewMode) GetValue(PreviewModeProperty);
            set => SetValue(PreviewModeProperty, value);
        }

        public bool FlashOn
        {
            get => (bool) GetValue(FlashOnProperty);
            set => SetValue(FlashOnProperty, value);
        }

        public bool QREnabled
        {
            get => (bool) GetValue(QREnabledProperty);
            set => SetValue(QREnabledProperty, value);
        }

        public bool Paused
        {
            get => (bool) GetValue(PausedProperty);
            set => SetValue(PausedProperty, value);
        }

        /// <summary>
        ///     False mirrors the front camera's capture the way its preview shows it.
        /// </summary>
        public bool CorrectMirror
        {
            get => (bool) GetValue(CorrectMirrorProperty);
            set => SetValue(CorrectMirrorProperty, value);
        }

        public Func<IQRReading, Task> OnQRReading { get; set; }

        public Action<CameraStreamView> CameraChangedHandler { get; set; }

        /// <summary>
        ///     Picks the capture size from the camera's sizes, smallest first; an empty size lets the renderer take the largest.
        /// </summary>
        public Func<IEnumerable<Size>, Size> ResolutionChooserDelegate { get; set; } = sizes => sizes.LastOrDefault();

        public ICameraStreamViewImpl Renderer { get; set; }

        /// <summary>
        /// With no renderer the lifted comparison is false, so the view reads as having a single
        /// camera.
        /// </summary>
        public bool MultipleCameras => Renderer?.CameraCount > 1;

        /// <summary>
        /// Comparing with true turns a missing renderer's null into false.
        /// </summary>
        public bool FlashAvailable => Renderer?.FlashAvailable == true;

        public ImageSource FlashIcon => FlashOn ? "flash_encendido" : "flash_desactivado";

        public ImageSource CameraIcon => "camara_frontal";

        public ICommand ToggleFlash { get; }

        public ICommand ToggleCamera { get; }

        /// <summary>
        /// With no renderer the task completes at once with a zero-length array rather than null.
        /// </summary>
        public Task<byte[]> CaptureJpeg() => Renderer?.CaptureJpeg(CorrectMirror) ?? Task.FromResult(new byte[0]);

        /// <summary>
        /// Start and Stop only flip Paused; the Paused change callback passes the state to the
        /// renderer.
        /// </summary>
        public void Start() => Paused = false;

        public void Stop() => Paused = true;

        /// <summary>
        ///     Called by the renderer, from any thread, once a camera is open.
        /// </summary>
        public void OnCameraChanged()
        {
            // The renderer may call this from a background thread, so the change notifications and
            // the handler run on the main thread, where bindings and UI may be touched.
            Device.BeginInvokeOnMainThread(() =>
            {
                OnPropertyChanged(nameof(MultipleCameras));
                OnPropertyChanged(nameof(FlashAvailable));
                CameraChangedHandler?.Invoke(this);
            });
        }
    }
}
