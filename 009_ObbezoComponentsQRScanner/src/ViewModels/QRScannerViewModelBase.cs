/*
 * Drives a QR scanning screen: it puts either a camera view or a manual-entry view into
 * ScannerView, turns camera readings and typed codes into user records from SiteDetailsStorage,
 * and hands them to a subclass. Camera readings go OnScanResult to HandleReadingForQR to
 * InternalHandleReadingForUsers, and typed codes go ValidateManualId to
 * InternalHandleReadingForUsers. Both end in the array overload of HandleReadingForUser, which
 * picks one record and calls the abstract single-record overload. An interlocked flag lets only
 * one handling run at a time, and failures show ErrorMessage for two seconds. OnAppearing builds
 * the view, and OnDisappearing stops and drops it.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using System.Windows.Input;
using SolviTro.Components.CameraStream.Controls;
using SolviTro.Core.Extensions;
using SolviTro.Core.Infraestructure;
using SolviTro.Core.Infraestructure.PicoIoC;
using Obbezo.Components.QRScanner.Controls;
using Obbezo.Components.QRScanner.Views;
using Obbezo.Infraestructure.Audio;
using Obbezo.Infraestructure.ViewModels;
using CyneRex.Security.Identity;
using ServiceDefinitions.Server;
using Xamarin.Essentials;
using Xamarin.Forms;

namespace Obbezo.Components.QRScanner.ViewModels
{
    public abstract class QRScannerViewModelBase : BaseViewModel
    {
        /// <summary>
        /// Remembers the last handled camera reading so that a code held in front of the camera is
        /// not handled again on every frame.
        /// </summary>
        private class LastReading
        {
            private readonly IQRReading _reading;

            public LastReading(IQRReading reading)
            {
                _reading = reading;
            }

            /// <summary>
            /// A reading is a repeat when its text matches ignoring case and it came less than four
            /// seconds after the stored one. OnScanResult stores only the readings it handles, so
            /// the window counts from the first one: the same code at 0 s, 3 s and 5 s is handled
            /// at 0 s, skipped at 3 s and handled again at 5 s, since 5 - 0 is not under 4.
            /// </summary>
            public bool IsSame(IQRReading newReading)
            {
                return string.Equals(newReading.DisplayText, _reading.DisplayText, StringComparison.OrdinalIgnoreCase) &&
                       newReading.Timestamp - _reading.Timestamp < TimeSpan.FromSeconds(4);
            }
        }
        protected readonly INavigation Navigation;
        public CachedProperty<SiteDetails> SiteDetailsStorage;
        protected readonly IToneGenerator toneGenerator;
        public bool AllowMultipleProfiles {get;set;}= false;
        private LastReading lastReading;
        /// <summary>
        /// Zero while no reading is being handled and one while InternalHandleReadingForUsers runs.
        /// It is set through Interlocked.Exchange and cleared in the finally block there.
        /// </summary>
        private int _isHandling;
        private View _scannerView;
        private bool _manualModeEnabled = true;
        private const string _frontCameraKey = "QRScannerViewModel_FrontCamera";
        /// <summary>
        /// Stays null until the user picks a camera. A saved choice is read back from Preferences
        /// at construction and takes precedence over PreferFrontCamera.
        /// </summary>
        public bool? _frontCamera = Preferences.ContainsKey(_frontCameraKey) ? Preferences.Get(_frontCameraKey, default(bool)) : default(bool?);
        private bool _manualMode;
        private string _manualEntry;
        public string _errorMessage;

        public QRScannerViewModelBase(INavigation navigation, CachedProperty<SiteDetails> siteDetailsStorage)
        {
            Navigation = navigation ?? throw new ArgumentNullException(nameof(navigation));
            SiteDetailsStorage = siteDetailsStorage ?? throw new ArgumentNullException(nameof(siteDetailsStorage));
            // Can stay null when no tone generator is registered, which is why Beep is called with
            // ?..
            toneGenerator = DependencyProvider.Current.TryResolve<IToneGenerator>();
        }

        public View ScannerView
        {
            get => _scannerView;
            set => SetProperty(ref _scannerView, value);
        }

        /// <summary>
        /// Read from the live view, so this is false while no camera view is shown, as in manual
        /// mode or after OnDisappearing.
        /// </summary>
        public bool FlashOn => (ScannerView as ICameraStreamView)?.FlashOn ?? false;

        public bool FlashAvailable => (ScannerView as ICameraStreamView)?.FlashAvailable ?? false;

        public bool ManualModeEnabled
        {
            get => _manualModeEnabled;
            set
            {
                // Switching manual entry off also leaves manual mode, but only when the value
                // really changed.
                if (SetProperty(ref _manualModeEnabled, value) && !_manualModeEnabled)
                {
                    ManualMode = false;
                }
            }
        }

        public bool PreferFrontCamera { get; set; }
        public bool FrontCamera
        {
            get => _frontCamera ?? PreferFrontCamera;
            set
            {
                // The choice is saved in Preferences and pushed to a camera that is already on
                // screen. A view built later gets it through UpdateScannerView.
                if (SetProperty(ref _frontCamera, value))
                {
                    Preferences.Set(_frontCameraKey, value);
                    if (ScannerView is ICameraStreamView scanner)
                    {
                        scanner.CameraFacing = value ? CameraFacing.Front : CameraFacing.Rear;
                    }
                }
            }
        }

        public bool ManualMode
        {
            get => _manualMode;
            protected set => SetProperty(ref _manualMode, value);
        }

        public string ManualEntry
        {
            get => _manualEntry;
            // Stored trimmed, so " 123 " is kept as "123".
            set => SetProperty(ref _manualEntry, value?.Trim());
        }

        public string ErrorMessage
        {
            get => _errorMessage;
            protected set => SetProperty(ref _errorMessage, value);
        }

        public ICommand ToggleManualMode => new Command(() =>
        {
            ManualMode = !ManualMode;
            UpdateScannerView();
        });

        public ICommand ToggleFlash => new Command(() =>
        {
            if (_scannerView is ICameraStreamView scanner)
            {
                scanner.FlashOn = !scanner.FlashOn;
            }

            // FlashOn has no backing field, so its change notification must be raised by hand
            // after the view's flash is toggled.
            OnPropertyChanged(nameof(FlashOn));
        });

        public ICommand ToggleCamera => new Command(() =>
        {
            FrontCamera = !FrontCamera;
        });

        public ICommand ValidateManualId => new Command(async () =>
        {
            var id = ManualEntry?.Trim();
            if (!id.IsNullOrWhitespace())
            {
                var data = await NotifyUser(() => SiteDetailsStorage.GetValueAsync());
                // First looks up records by id. When none are found, it falls back to a single
                // record looked up by code, trying the text as typed, then with a trailing comma,
                // then with a trailing period.
                Dictionary<string,string>[] userData = data?.UsersForId(id).ToArray() ?? Array.Empty<Dictionary<string,string>>();
                if (userData.Length == 0)
                {
                    var us = data?.UserForCod(id);
                    us ??= data?.UserForCod(id+",") ?? data?.UserForCod(id+".");
                    userData = us ==null ? userData : new []{us};
                }
                // Null records are dropped, and the entry is cleared only when something was
                // found, so an unknown code stays editable. An empty array still goes on, and the
                // array overload of HandleReadingForUser throws for it, so the user sees the
                // no-data message.
                userData = userData?.Where(u=>u!=null).ToArray() ?? Array.Empty<Dictionary<string,string>>();
                if (userData.Length > 0)
                {
                    ManualEntry = null;
                }
                await InternalHandleReadingForUsers(userData);
            }
        });

        protected abstract Task<bool> HandleReadingForUser(Dictionary<string, string> userData);

        public void OnAppearing()
        {
            UpdateScannerView();
        }

        public void OnDisappearing()
        {
            (ScannerView as ICameraStreamView)?.Stop();
            // Dropping the view makes the next OnAppearing build a fresh one with the current
            // settings.
            ScannerView = null;
        }

        protected virtual async Task HandleReadingForQR(string qrCode)
        {
            var data = await SiteDetailsStorage.GetValueAsync();
            // The record for the code can be null. It is passed on in a one-element array, and
            // InternalHandleReadingForUsers runs that array through NonNull before the handler
            // sees it.
            await InternalHandleReadingForUsers(new []{data?.UserForCod(qrCode)});
        }

        protected virtual async Task<bool> HandleReadingForUser(Dictionary<string, string>[] userData)
        {
            if (userData.Length < 1)
            {
                throw new InvalidOperationException(ViewModels.Resources.QRScannerViewModelBase.errNoData);
            }

            // A single record is used directly, and several are offered in WorkerProfileSelector.
            // A null result is treated as no data.
            var user = userData.Length > 1 ? await WorkerProfileSelector.Show(Navigation, userData) : userData[0];
            if (user == null)
            {
                throw new InvalidOperationException(ViewModels.Resources.QRScannerViewModelBase.errNoData);
            }

            return await HandleReadingForUser(user);
        }

        protected async Task HandleError(Exception e = null)
        {
            // Called with no exception, this shows the generic no-data text, and the message is
            // cleared after two seconds.
            ErrorMessage = e?.Message ?? ViewModels.Resources.QRScannerViewModelBase.errNoData;
            await Task.Delay(2000);
            ErrorMessage = null;
        }

        private void UpdateScannerView()
        {
            if (ManualMode)
            {
                // An existing view is reused when it is already the right type, so repeated calls
                // keep the same camera running.
                ScannerView = ScannerView as ManualCodeView ?? new ManualCodeView(this);
                return;
            }

            // iOS gets ScannerViewControl, and other platforms get CameraStreamView, whose
            // camera-change handler refreshes all bindings such as FlashAvailable.
            if (Device.RuntimePlatform == Device.iOS)
            {
                ScannerView = ScannerView as ScannerViewControl ?? new ScannerViewControl
                {
                    OnQRReading = OnScanResult,
                    CameraFacing = FrontCamera ? CameraFacing.Front : CameraFacing.Rear
                };
            }
            else
            {
                ScannerView = ScannerView as CameraStreamView ?? new CameraStreamView
                {
                    OnQRReading = OnScanResult,
                    CameraChangedHandler = s => NotifyAll(),
                    CameraFacing = FrontCamera ? CameraFacing.Front : CameraFacing.Rear,
                    PreviewMode = CameraPreviewMode.FullPreview
                };
            }
        }

        private async Task OnScanResult(IQRReading result)
        {
            // Readings are ignored unless a camera view is current, and repeats inside
            // LastReading's window are skipped before the beep.
            if (_scannerView is ICameraStreamView scanner)
            {
                if (lastReading?.IsSame(result) == true)
                {
                    return;
                }

                lastReading = new LastReading(result);
                toneGenerator?.Beep();
                // The camera is paused while the reading is handled. A failure is shown like a
                // reading without data, and the camera goes on either way.
                scanner.Paused = true;
                try
                {
                    await HandleReadingForQR(result.DisplayText);
                }
                catch (Exception e)
                {
                    await HandleError(e);
                }
                finally
                {
                    scanner.Paused = false;
                }
            }
        }

        private async Task InternalHandleReadingForUsers(Dictionary<string, string>[] userData)
        {
            // Exchange sets the flag and returns the old value, so only the call that saw zero
            // handles the data. A call arriving meanwhile does nothing and shows no error.
            var handling = Interlocked.Exchange(ref _isHandling, 1) == 0;
            try
            {
                if (handling)
                {
                    if (userData != null)
                    {
                        try
                        {
                            if (await HandleReadingForUser(userData.NonNull().ToArray()))
                            {
                                return;
                            }
                        }
                        catch(Exception e)
                        {
                            await HandleError(e);
                            return;
                        }
                    }
                    // Reached when the data is null or the handler returns false. It shows the
                    // generic no-data message.
                    await HandleError();
                }
            }
            finally
            {
                // Only the call that took the flag clears it, so a dropped call leaves the one in
                // progress alone.
                if (handling)
                {
                    _isHandling = 0;
                }
            }
        }
    }
}
