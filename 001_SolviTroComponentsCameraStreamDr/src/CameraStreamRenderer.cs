/*
 * Shows a live Android camera preview for a Xamarin.Forms CameraStreamView on a TextureView, can
 * pass frames to a barcode decoder, and captures NV21 or JPEG stills. When the texture surface
 * becomes available, OpenCamera runs on a background task. It picks a device, configures it,
 * attaches the surface, creates the decoder and posts preview scaling to the main thread. All
 * camera replacement goes through the CurrentCamera setter, which stops and releases the previous
 * device and its decoder. The setter also keeps activity lifecycle callbacks registered only while
 * a camera is held, so app pause and resume stop and restart the preview. Layout, surface size and
 * element property changes only rescale or reconfigure the camera that is already open.
 */
using System;
using System.ComponentModel;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Threading.Tasks;
using Android.App;
using Android.Content;
using Android.Graphics;
using Android.Hardware;
using Android.OS;
using Android.Views;
using Android.Widget;
using SolviTro.Components.CameraStream.Controls;
using SolviTro.Components.CameraStream.Droid.Extensions;
using ApxLabs.FastAndroidCamera;
using Xamarin.Forms;
using Xamarin.Forms.Platform.Android;
using Application = Android.App.Application;
using Camera = Android.Hardware.Camera;
using CameraFacing = SolviTro.Components.CameraStream.Controls.CameraFacing;
using CameraInfo = Android.Hardware.Camera.CameraInfo;
using Parameters = Android.Hardware.Camera.Parameters;
using Size = Xamarin.Forms.Size;
using SurfaceOrientation = Android.Views.SurfaceOrientation;
using Trace = System.Diagnostics.Trace;

[assembly: ExportRenderer(typeof(CameraStreamView), typeof(SolviTro.Components.CameraStream.Droid.CameraStreamRenderer))]

namespace SolviTro.Components.CameraStream.Droid
{
    // ReSharper disable once ClassNeverInstantiated.Global
    [Android.Runtime.Preserve(AllMembers = true)]
    public class CameraStreamRenderer : ViewRenderer<CameraStreamView, TextureView>, TextureView.ISurfaceTextureListener, Android.Hardware.Camera.IAutoFocusCallback, Application.IActivityLifecycleCallbacks,
        ICameraStreamViewImpl
    {
        /// <summary>
        /// Built once per process when the class is first used and shared by every renderer
        /// instance, so camera enumeration is not repeated.
        /// </summary>
        private static readonly CameraList Cameras = new CameraList();

        private CameraInfo CurrentCameraInfo;
        private Android.Hardware.Camera _currentCamera;
        private Parameters CurrentCameraParams;
        private Android.Graphics.SurfaceTexture CurrentSurface;

        #region temporary buffered variables

        /// <summary>
        /// Picture size chosen in ConfigureCamera; OpenCamera also uses it as the surface buffer
        /// size, so ConfigureCamera must run first.
        /// </summary>
        private Size CurrentImageSize;
        /// <summary>
        /// Pixel size of the TextureView surface; while either side is zero,
        /// UpdateCameraAspectRatio does nothing.
        /// </summary>
        private Size CurrentSurfaceSize;
        private BarcodeDecoder _decoder;
        private bool _isPaused;

        #endregion

        private Android.Hardware.Camera CurrentCamera
        {
            get => _currentCamera;
            set
            {
                // The swap is atomic, so a caller on the background open task and one on the main
                // thread never both get the same old camera to release.
                var oldCamera = System.Threading.Interlocked.Exchange(ref _currentCamera, value);
                oldCamera?.StopPreview();
                // The decoder is tied to the old camera, so it is released after the preview stops
                // and before the camera itself is released.
                Decoder = null;
                oldCamera?.Release();
                // Without an Application context, callbacks are neither registered nor
                // unregistered, but the camera swap above has already happened.
                if (!(Context.ApplicationContext is Application app)) return;
                if (_currentCamera != null)
                    app.RegisterActivityLifecycleCallbacks(this);
                else
                    app.UnregisterActivityLifecycleCallbacks(this);
            }
        }

        private BarcodeDecoder Decoder
        {
            get => _decoder;
            set => System.Threading.Interlocked.Exchange(ref _decoder, value)?.Release();
        }

        /// <summary>
        ///     Real device orientation: 0 - 0, 1 - 90, 2 - 180, 3 - 270 C.C.W.
        /// </summary>
        private int DeviceOrientation
        {
            get
            {
                // Converts the display rotation enum into degrees, so it can be combined with the
                // sensor orientation in SetCameraOrientation and CaptureJpeg.
                switch (Context.GetActivity().WindowManager.DefaultDisplay.Rotation)
                {
                    case SurfaceOrientation.Rotation0: return 0;
                    case SurfaceOrientation.Rotation90: return 90;
                    case SurfaceOrientation.Rotation180: return 180;
                    case SurfaceOrientation.Rotation270: return 270;
                    default: return 0;
                }
            }
        }

        public bool Pause
        {
            get => _isPaused;
            set
            {
                if (value == _isPaused) return;
                _isPaused = value;
            }
        }

        public CameraStreamRenderer(Context context) : base(context)
        {
        }

        /// <summary>
        /// Setting CurrentCamera to null releases the device and decoder and unregisters the
        /// lifecycle callbacks before the base renderer is disposed.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            CurrentCamera = null;
            base.Dispose(disposing);
        }

        protected override void OnElementChanged(ElementChangedEventArgs<CameraStreamView> e)
        {
            base.OnElementChanged(e);
            if (DesignMode.IsDesignModeEnabled) return;
            // A detached element gives up the camera; the surface listener reopens one when a
            // surface is available.
            if (e.OldElement != null) CurrentCamera = null;
            if (e.NewElement == null) return;
            // Gives the shared view a back-reference, so its calls reach this renderer's capture
            // and flash members.
            e.NewElement.Renderer = this;
            if (Control == null)
                SetNativeControl(CreateNativeControl());
        }

        protected override void OnElementPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            base.OnElementPropertyChanged(sender, e);
            switch (e.PropertyName)
            {
                case nameof(CameraStreamView.CameraFacing):
                    // Reopening runs the full facing selection again; it does nothing until a
                    // surface exists.
                    OpenCamera();
                    break;
                case nameof(CameraStreamView.PreviewMode):
                    UpdateCameraAspectRatio();
                    break;
                case nameof(CameraStreamView.FlashOn):
                    UpdateFlash();
                    break;
            }
        }

        protected override void OnLayout(bool changed, int left, int top, int right, int bottom)
        {
            base.OnLayout(changed, left, top, right, bottom);
            // Each layout pass reapplies the scale, because rotation and view size may have
            // changed.
            UpdateCameraAspectRatio();
        }

        /// <summary>
        /// The renderer listens for its own surface events; those events, not OnElementChanged,
        /// trigger opening the camera.
        /// </summary>
        protected override TextureView CreateNativeControl() => new TextureView(Context) {SurfaceTextureListener = this};

        private void OpenCamera()
        {
            // Without a surface there is nothing to preview into; OnSurfaceTextureAvailable calls
            // this again later.
            if (CurrentSurface == null) return;
            // The permission check and Camera.Open run off the UI thread; StartNew with an async
            // lambda returns a nested task, which Unwrap flattens so faults reach the
            // continuation.
            Task.Factory.StartNew(async () =>
            {
                var permissionResult = await CameraPermissions.CanAccessCameraAsync(Context);
                if (!permissionResult) return;
                int? cameraId = Element.CameraFacing == CameraFacing.Front
                    ? Cameras.FrontFacingCameraId
                    : Cameras.BackFacingCameraId;

                // If no camera matches the requested facing, the default id is used instead.
                cameraId = cameraId ?? Cameras.DefaultCameraId;
                if (cameraId == null) return;
                // Clearing first stops and releases any open device before Open is called for the
                // next one.
                CurrentCamera = null;
                CurrentCamera = Android.Hardware.Camera.Open(cameraId.Value);
                CurrentCameraInfo = Cameras.Cameras[cameraId.Value];
                ConfigureCamera();
                // The surface buffer is sized to the chosen picture size, so the texture matches
                // the configured resolution.
                CurrentSurface.SetDefaultBufferSize((int) CurrentImageSize.Width, (int) CurrentImageSize.Height);
                CurrentCamera.SetPreviewTexture(CurrentSurface);
                if (Element.QREnabled)
                {
                    Decoder = BarcodeDecoder.Create(Context, CurrentCamera, OnQRReading);
                    // Create returns null when the decoder cannot be built; the preview still
                    // starts without QR reading.
                    if (Decoder == null)
                    {
                        // google vision not available
                        Trace.TraceError("Google Vision not available");
                        Application.SynchronizationContext.Post(_ =>
                        {
                            Toast.MakeText(Context, Resource.String.errGoogleVision, ToastLength.Short)?.Show();
                        }, null);
                    }
                }

                // The view's scale is set on the main thread.
                Application.SynchronizationContext.Post(_ => UpdateCameraAspectRatio(), null);
                // A paused element keeps the configured camera but does not start the preview.
                if (!Element.Paused)
                    CurrentCamera.StartPreview();
                Element.OnCameraChanged();
            }).Unwrap().ContinueWith(t =>
            {
                // A camera that fails to open or configure is reported and released.
                Trace.TraceError($"Error opening camera: {t.Exception?.GetBaseException().Message}");
                // Clearing the camera releases any partly opened device and unregisters the
                // lifecycle callbacks.
                CurrentCamera = null;
            }, TaskContinuationOptions.OnlyOnFaulted);
        }

        private void ConfigureCamera()
        {
            var cam = CurrentCamera;
            if (cam == null) return;
            var p = CurrentCameraParams = cam.GetParameters();
            // NV21 is set explicitly as the preview format, the raw frame layout that CaptureYUV
            // reports.
            p.PreviewFormat = ImageFormatType.Nv21;
            // Focus modes are tried from continuous-picture down to fixed; if none is supported,
            // the camera's current mode is kept.
            var supportedModes = p.SupportedFocusModes;
            
            // Android 4.0+: ICS
            // https://developer.android.com/reference/android/hardware/Camera.Parameters#FOCUS_MODE_CONTINUOUS_PICTURE
            if ((int)global::Android.OS.Build.VERSION.SdkInt >= 14 && supportedModes.Contains("continuous-picture"))
                p.FocusMode = "continuous-picture";
            else if (supportedModes.Contains("continuous-video"))
                p.FocusMode = "continuous-video";
            else if (supportedModes.Contains("auto"))
                p.FocusMode = "auto";
            else if (supportedModes.Contains("fixed"))
                p.FocusMode = "fixed";
            
            // Sizes are sorted by area, smallest first, so LastOrDefault below gives the largest.
            // Select is lazy and is run again on each enumeration.
            var supportedResolutions = p.SupportedPictureSizes
                .OrderBy(res => res.Width * res.Height)
                .ToArray()
                .Select(s => new Size(s.Width, s.Height));
            // The element's delegate picks a size; a zero size means no choice was made, and the
            // largest supported size is used.
            CurrentImageSize = Element.ResolutionChooserDelegate(supportedResolutions);
            
            if (CurrentImageSize.IsZero)
                CurrentImageSize = supportedResolutions.LastOrDefault();
            
            p.SetPictureSize((int) CurrentImageSize.Width, (int) CurrentImageSize.Height);
            
            // This runs after the choice above, so a camera that supports continuous-video ends
            // with it even when continuous-picture was picked.
            if (supportedModes.Contains("continuous-video"))
                p.FocusMode = "continuous-video";
            
            cam.SetParameters(p);
            // Only auto and macro need an explicit focus pass; CancelAutoFocus clears any pass in
            // progress before a new one starts, and the callback ignores the result.
            switch(p.FocusMode)
            {
                case "auto":
                case "macro":
                    cam.CancelAutoFocus();
                    cam.AutoFocus(this);
                    break;
            }
        }

        private void UpdateCameraAspectRatio()
        {
            var currentCamera = CurrentCamera;
            if (currentCamera == null || CurrentSurfaceSize.Width == 0 || CurrentSurfaceSize.Height == 0)
                return;

            // Display orientation is reapplied on every rescale, so a device rotation also turns
            // the preview.
            SetCameraOrientation();

            var cameraSize = currentCamera.GetParameters().PreviewSize;
            var surfaceOrientation = Context.GetActivity().WindowManager.DefaultDisplay.Rotation;
            // Preview sizes are given in sensor landscape terms; in portrait (rotation 0 or 180)
            // width and height are swapped. Example: a 1920x1080 preview at rotation 0 becomes
            // 1080x1920.
            var rotatedSize = surfaceOrientation == SurfaceOrientation.Rotation90 || surfaceOrientation == SurfaceOrientation.Rotation270
                ? new Size(cameraSize.Width, cameraSize.Height)
                : new Size(cameraSize.Height, cameraSize.Width);
            // Scale up/down (any aspect ratio) be transform

            if (CurrentSurfaceSize.Width / CurrentSurfaceSize.Height >= rotatedSize.Width / rotatedSize.Height)
            {
                // tablets

                if (Element.PreviewMode == CameraPreviewMode.Fit)
                {
                    // X          = Width * (SurfaceHeight / CameraHeight) / SurfaceWidth
                    Control.ScaleX = (float) (rotatedSize.Width * (CurrentSurfaceSize.Height / rotatedSize.Height) / CurrentSurfaceSize.Width);
                    // Only one axis is scaled; the other stays at 1, so the aspect ratio is
                    // corrected against the full surface.
                    Control.ScaleY = 1f;
                }
                else
                {
                    // Y          = Height * (SurfaceWidth / CameraWidth) / SurfaceHeight
                    Control.ScaleY = (float) (rotatedSize.Height * (CurrentSurfaceSize.Width / rotatedSize.Width) / CurrentSurfaceSize.Height);
                    Control.ScaleX = 1f;
                }
            }
            else
            {
                if (Element.PreviewMode == CameraPreviewMode.Fit)
                {
                    // Y          = Height * (SurfaceWidth / CameraWidth) / SurfaceHeight
                    Control.ScaleY = (float) (rotatedSize.Height * (CurrentSurfaceSize.Width / rotatedSize.Width) / CurrentSurfaceSize.Height);
                    Control.ScaleX = 1f;
                }
                else
                {
                    // X          = Width * (SurfaceHeight / CameraHeight) / SurfaceWidth
                    Control.ScaleX = (float) (rotatedSize.Width * (CurrentSurfaceSize.Height / rotatedSize.Height) / CurrentSurfaceSize.Width);
                    Control.ScaleY = 1f;
                }
            }
        }

        private void SetCameraOrientation()
        {
            var cameraInfo = CurrentCameraInfo;
            var camera = CurrentCamera;
            if (camera == null || cameraInfo == null) return;
            var rotation = DeviceOrientation;

            if (CurrentCameraInfo.Facing == Android.Hardware.CameraFacing.Front)
            {
                // fix preview rotation - as it shows reversed
                var result = (cameraInfo.Orientation + rotation) % 360;
                camera.SetDisplayOrientation((360 - result) % 360);
            }
            else
            {
                // Adding 360 keeps the result non-negative. Example: a back sensor at 90 with the
                // display at 0 gives 90; with the display at 90 it gives 0.
                var result = (cameraInfo.Orientation - rotation + 360) % 360;
                camera.SetDisplayOrientation(result);
            }
        }

        private void UpdateFlash()
        {
            try
            {
                // Torch keeps the flash lit during the preview; the cached parameters are changed
                // and then written back to the device.
                CurrentCameraParams.FlashMode = Element.FlashOn ? "torch" : "off";
                CurrentCamera.SetParameters(CurrentCameraParams);
            }
            catch (Exception e)
            {
                Trace.TraceError($"Error setting flash: {e.Message}");
                // After a failure the cache is read again from the device, so it matches what the
                // camera actually holds; it becomes null if no camera is open.
                CurrentCameraParams = CurrentCamera?.GetParameters();
            }
        }

        internal void OnQRReading(IQRReading reading)
        {
            // Readings that arrive while the element is paused are dropped before any work is
            // dispatched.
            if (Element.Paused)
                return;
            // The element's handler runs on the main thread; Element is checked again there
            // because the renderer may have been detached in the meantime.
            Device.BeginInvokeOnMainThread(async () =>
            {
                if (Element?.OnQRReading != null)
                    await Element.OnQRReading(reading);
            });
        }

        // TextureView.ISurfaceTextureListener
        public void OnSurfaceTextureAvailable(Android.Graphics.SurfaceTexture surface, int width, int height)
        {
            // A zero-sized surface is ignored, so no camera is opened for it and
            // CurrentSurfaceSize never holds a zero size from this path.
            if (width == 0 || height == 0) return;
            CurrentSurface = surface;
            CurrentSurfaceSize = new Size(width, height);
            OpenCamera();
        }

        public bool OnSurfaceTextureDestroyed(Android.Graphics.SurfaceTexture surface)
        {
            // The camera is released before the surface reference is dropped; returning true lets
            // the TextureView release the SurfaceTexture itself.
            CurrentCamera = null;
            CurrentSurface = null;
            return true;
        }

        public void OnSurfaceTextureSizeChanged(Android.Graphics.SurfaceTexture surface, int width, int height)
        {
            // Only the scale is updated; the camera and its buffer size stay as they are.
            CurrentSurface = surface;
            CurrentSurfaceSize = new Size(width, height);
            UpdateCameraAspectRatio();
        }

        public void OnSurfaceTextureUpdated(Android.Graphics.SurfaceTexture surface)
        {
        }

        void Android.Hardware.Camera.IAutoFocusCallback.OnAutoFocus(bool success, Android.Hardware.Camera camera)
        {
        }

        private class CameraList
        {
            public CameraInfo[] Cameras { get; }
            public int? DefaultCameraId => Cameras?.Length > 0 ? 0 : 0 /* Для GP используем камеру, которая есть всегда*/;
            public int? BackFacingCameraId { get; }
            public int? FrontFacingCameraId { get; }

            public CameraList()
            {
                try
                {
                    // Each entry's index is the camera id passed to Camera.Open; if several
                    // cameras share a facing, the highest index is kept.
                    Cameras = new CameraInfo[Android.Hardware.Camera.NumberOfCameras];
                    for (int i = 0; i < Cameras.Length; i++)
                    {
                        var info = new CameraInfo();
                        Android.Hardware.Camera.GetCameraInfo(i, info);

                        if (info.Facing == Android.Hardware.CameraFacing.Front)
                            FrontFacingCameraId = i;
                        else if (info.Facing == Android.Hardware.CameraFacing.Back)
                            BackFacingCameraId = i;

                        Cameras[i] = info;
                    }
                }
                catch (Exception)
                {
                    // all good
                    Cameras = new CameraInfo[0];
                }
            }
        }

        public int CameraCount => Cameras?.Cameras.Length ?? 0;
        /// <summary>
        /// Reads the cached parameters from the last configuration, so it is false until a camera
        /// has been configured.
        /// </summary>
        public bool FlashAvailable => CurrentCameraParams?.SupportedFlashModes?.Contains("torch") == true;

        /// <summary>
        ///     Get NV21 buffer
        /// </summary>
        /// <returns>NV21 image buffer in raw form (not a file)</returns>
        public Task<byte[]> CaptureYUV() => CurrentCamera?.CaptureFrame(false) ?? Task.FromResult(new byte[0]);

        /// <summary>
        ///     Get JPEG file
        ///     <param name="correctMirror">By default mirrors FRONT camera image (exported version is not mirrored like preview)</param>
        /// </summary>
        /// <returns>JPEG image in raw form (not a file)</returns>
        public async Task<byte[]> CaptureJpeg(bool correctMirror)
        {
            // Without a camera an empty array is returned instead of throwing.
            if (CurrentCamera == null) return new byte[0];
            var jpegBytes = await CurrentCamera.CaptureFrame(true);
            // The element is paused after every successful capture, which stops QR readings from
            // being forwarded.
            Element.Paused = true;
            // Uses the same rotation formulas as SetCameraOrientation but without the front-camera
            // negation. Example: a back sensor at 90 with the display at 0 turns the JPEG by 90
            // degrees.
            var rotationCorrection = CurrentCameraInfo.Facing == Android.Hardware.CameraFacing.Front
                ? (CurrentCameraInfo.Orientation + DeviceOrientation) % 360
                : (CurrentCameraInfo.Orientation - DeviceOrientation + 360) % 360;
            // Passing false mirrors a front-camera image; passing true, or using a back camera,
            // leaves it unmirrored.
            var mirrorCourrection = correctMirror ? false : CurrentCameraInfo.Facing == Android.Hardware.CameraFacing.Front;
            // No need to correct anything
            if (rotationCorrection == 0 && !mirrorCourrection) return jpegBytes;
            using var bitmap = global::Android.Graphics.BitmapFactory.DecodeByteArray(jpegBytes, 0, jpegBytes.Length);
            using (var m = new global::Android.Graphics.Matrix())
            {
                // The rotation is applied first and the horizontal flip after it, so the mirror
                // acts on the already rotated image.
                m.PreRotate(rotationCorrection);
                if (mirrorCourrection)
                    m.PostScale(-1f, 1f);
                using var bm = global::Android.Graphics.Bitmap.CreateBitmap(bitmap, 0, 0, bitmap.Width, bitmap.Height, m, false);
                using (var memoryStream = new System.IO.MemoryStream())
                {
                    // The corrected bitmap is encoded again as JPEG at quality 90, so its bytes
                    // differ from the camera's output.
                    bm.Compress(Bitmap.CompressFormat.Jpeg, 90, memoryStream);
                    return memoryStream.ToArray();
                }
            }
        }

        public void OnActivityCreated(Activity activity, Bundle savedInstanceState)
        {
        }

        public void OnActivityDestroyed(Activity activity)
        {
        }

        public void OnActivityPaused(Activity activity)
        {
            Trace.TraceInformation("Activity paused");
            // These callbacks are registered only while a camera is held, and stopping the preview
            // here keeps the device open but idle.
            CurrentCamera?.StopPreview();
            // Clearing the decoder releases it; it is recreated on resume when QR reading is
            // enabled.
            Decoder = null;
        }

        public void OnActivityResumed(Activity activity)
        {
            Trace.TraceInformation("Activity resumed");
            if (CurrentCamera is Camera camera)
            {
                // The decoder is built again for the same camera before the preview restarts.
                if (Element.QREnabled)
                    Decoder = BarcodeDecoder.Create(Context, camera, OnQRReading);
                camera.StartPreview();
            }
        }

        public void OnActivitySaveInstanceState(Activity activity, Bundle outState)
        {
        }

        public void OnActivityStarted(Activity activity)
        {
        }

        public void OnActivityStopped(Activity activity)
        {
        }
    }
}
