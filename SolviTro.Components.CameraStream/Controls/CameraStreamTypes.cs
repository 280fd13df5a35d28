using System;
using System.Threading.Tasks;

namespace SolviTro.Components.CameraStream.Controls
{
    public enum CameraFacing
    {
        Back = 0,
        Rear = Back,
        Front
    }

    public enum CameraPreviewMode
    {
        Fill,
        Fit,
        FullPreview
    }

    public interface IQRReading
    {
        string DisplayText { get; }
        DateTime Timestamp { get; }
    }

    /// <summary>
    ///     What a camera control offers to the screens that host it, whatever draws the preview.
    /// </summary>
    public interface ICameraStreamView
    {
        CameraFacing CameraFacing { get; set; }
        CameraPreviewMode PreviewMode { get; set; }
        bool MultipleCameras { get; }
        bool FlashAvailable { get; }
        bool FlashOn { get; set; }
        bool Paused { get; set; }
        bool QREnabled { get; set; }
        Func<IQRReading, Task> OnQRReading { get; set; }
        void Start();
        void Stop();
    }

    /// <summary>
    ///     The platform side of a <see cref="CameraStreamView"/>; the platform sets itself as the view's Renderer.
    /// </summary>
    public interface ICameraStreamViewImpl
    {
        bool Pause { get; set; }
        int CameraCount { get; }
        bool FlashAvailable { get; }
        Task<byte[]> CaptureJpeg(bool correctMirror);
    }
}
