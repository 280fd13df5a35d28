// Stands in for ZXing.Net.Mobile.Forms (not served): the members ScannerViewControl calls, on the
// served ZXing.Net. Frames reach a ZXingScannerView only through a platform renderer, which this
// machine does not have.
using System.Collections.Generic;
using System.Windows.Input;
using Xamarin.Forms;

namespace ZXing.Mobile
{
    public class CameraResolution
    {
        public int Width { get; set; }
        public int Height { get; set; }
    }

    public delegate CameraResolution CameraResolutionSelectorDelegate(List<CameraResolution> availableResolutions);

    public class MobileBarcodeScanningOptions
    {
        public bool? TryHarder { get; set; }
        public List<BarcodeFormat> PossibleFormats { get; set; } = new List<BarcodeFormat>();
        public CameraResolutionSelectorDelegate CameraResolutionSelector { get; set; }
        public int DelayBetweenAnalyzingFrames { get; set; } = 150;
        public bool? UseFrontCameraIfAvailable { get; set; }
    }
}

namespace ZXing.Net.Mobile.Forms
{
    public class ZXingScannerView : View
    {
        public ZXing.Mobile.MobileBarcodeScanningOptions Options { get; set; } = new ZXing.Mobile.MobileBarcodeScanningOptions();
        public ICommand ScanResultCommand { get; set; }
        public Result Result { get; set; }
        public bool IsScanning { get; set; }
        public bool IsAnalyzing { get; set; }
        public bool IsTorchOn { get; private set; }

        public void ToggleTorch() => IsTorchOn = !IsTorchOn;
    }

    public class ZXingDefaultOverlay : Grid
    {
    }
}
