/*
 * Hosts a ZXing camera scanner restricted to QR codes, with its default overlay on top, inside a
 * clipped black layout, and hands each decoded text to OnQRReading on the main thread.
 * BuildScanner creates a new scanner whenever the control gets a parent or its camera facing
 * changes while attached. The resolution callback records the chosen camera's aspect ratio and
 * requests a new layout. LayoutChildren then sizes the camera view to that ratio, filling the
 * width and centring it vertically so that clipping crops any overflow.
 */
using SolviTro.Components.CameraStream.Controls;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Xamarin.Essentials;
using Xamarin.Forms;
using ZXing.Net.Mobile.Forms;
using ZXingMobile = ZXing.Mobile;

namespace Obbezo.Components.QRScanner.Controls {
	internal class ScannerViewControl
		: Layout<View>, ICameraStreamView {
		/// <summary>
		/// Minimum pixel count, width times height, for a preferred camera resolution.
		/// </summary>
		private const int minimumResolution = 700__000;
		private double cameraAr = 1;
		private ZXingScannerView scanner;

		public ScannerViewControl() {
			IsClippedToBounds = true;
			BackgroundColor = Color.Black;
		}
		private CameraFacing _cameraFacing;
		public CameraFacing CameraFacing {
			get => _cameraFacing;
			set {
				// When detached, only the value is stored; OnParentSet builds the scanner later
				// with the new facing.
				if (value != _cameraFacing) {
					_cameraFacing = value;
					if (Parent != null) {
						Stop();
						BuildScanner();
					}
				}
			}
		}
		public bool MultipleCameras => true;
		public bool FlashAvailable => true;

		private bool _paused;
		public bool Paused {
			get => _paused;
			set {
				_paused = value;
				if (scanner != null) {
					scanner.IsAnalyzing = !_paused;
				}
			}
		}


		public CameraPreviewMode PreviewMode { get; set; }
		public bool FlashOn {
			get => (scanner?.IsTorchOn).GetValueOrDefault();
			set {
				// ToggleTorch flips the current state, so it is called only when the state differs
				// from the requested one.
				if (scanner != null && scanner.IsTorchOn != value) {
					scanner.ToggleTorch();
				}
			}
		}

		public Func<IQRReading, Task> OnQRReading { get; set; }

		public bool QREnabled { get => true; set { } }

		public void Start() {
			if (scanner != null) {
				scanner.IsScanning = true;
				scanner.IsAnalyzing = true;
			}
		}

		public void Stop() {
			if (scanner != null) {
				scanner.IsAnalyzing = false;
				scanner.IsScanning = false;
			}
		}
		protected override void LayoutChildren(double x, double y, double width, double height) {
			var rect = new Rectangle(0, 0, width, height);
			foreach (var child in Children) {
				if (child is ZXingScannerView) {
					// Example: width 400 with 1280x720 (ratio 1.78) in portrait gives height 711;
					// in a 600-high control the offset is -55.5.
					var cameraHeight = Xamarin.Essentials.DeviceDisplay.MainDisplayInfo.Orientation == DisplayOrientation.Portrait ? width * cameraAr : width / cameraAr;
					var cameraYOffset = (cameraHeight - height) / 2 * -1;
					LayoutChildIntoBoundingRegion(child, new Rectangle(0, cameraYOffset, width, cameraHeight));
				} else {
					LayoutChildIntoBoundingRegion(child, rect);
				}
			}
		}
		protected override void OnParentSet() {
			base.OnParentSet();
			if (Parent != null) {
				BuildScanner();
			} else {
				Stop();
				Children.Clear();
			}
		}
		private void BuildScanner() {
			scanner = new ZXingScannerView();
			scanner.ScanResultCommand = new Command<ZXing.Result>(result => {
				MainThread.BeginInvokeOnMainThread(async () => {
					if (OnQRReading != null) {
						// The result comes with the command, so a scanner rebuilt or read again
						// before the queued call runs does not change it.
						await OnQRReading(new QRReading(result.Text));
					}
				});
			});
			scanner.Options.TryHarder = true;
			scanner.Options.PossibleFormats = new List<ZXing.BarcodeFormat> { ZXing.BarcodeFormat.QR_CODE };
			scanner.Options.CameraResolutionSelector = resList => {
				// Picks the largest resolution of at least 700,000 pixels, so 1920x1080 beats
				// 1280x720. If none qualifies, it falls back to the list's first entry.
				var cameraResolution = resList
					.OrderByDescending(c => c.Width * c.Height)
					.Where(c => (c.Width * c.Height) >= minimumResolution)
					.FirstOrDefault() ?? resList.FirstOrDefault();
				cameraAr = (double)cameraResolution.Width / cameraResolution.Height;

				InvalidateLayout();
				return cameraResolution;
			};
			scanner.Options.DelayBetweenAnalyzingFrames = 30;
			scanner.Options.UseFrontCameraIfAvailable = CameraFacing == CameraFacing.Front;
			// Removes any previous scanner and overlay so only one camera view is hosted.
			Children.Clear();
			Children.Add(scanner);
			Children.Add(new ZXingDefaultOverlay());
			if (Parent != null) {
				Start();
			}
		}

		private class QRReading : IQRReading {
			public string DisplayText { get; }
			/// <summary>
			/// Set when the reading object is created on the main thread, not when the frame was
			/// decoded.
			/// </summary>
			public DateTime Timestamp { get; } = DateTime.UtcNow;
			public QRReading(string displayText) {
				DisplayText = displayText;
			}
		}
	}
}
