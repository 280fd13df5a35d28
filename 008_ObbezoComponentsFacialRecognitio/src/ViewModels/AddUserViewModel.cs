/*
 * Runs the screen flow that registers a face picture for a person. The flow goes from legal text
 * to a start screen, a QR scan, a confirmation, a camera capture and a photo review, then an
 * upload and a return to the root page. Each step replaces MainContents with a new view whose
 * commands call the next handler, so the current view is the flow's only position marker. A valid
 * scan stores CurrentUser, which the photo steps then require. FullScreenHandler holds the
 * full-screen token from the start of a capture until the photo arrives or the page disappears.
 * EmployeeAccessScannerViewModel forwards each scanner reading into OnUserReading.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Runtime.CompilerServices;
using System.Threading;
using System.Threading.Tasks;
using SolviTro.Core.Extensions;
using SolviTro.Core.Infraestructure;
using SolviTro.Core.Infraestructure.PicoIoC;
using CyneRex.Security.Identity;
using ServiceDefinitions.Server;
using Obbezo.Components.FacialRecognition.Panels;
using Obbezo.Components.FacialRecognition.ViewModels.Resources;
using Obbezo.Components.FacialRecognition.Views.Resources;
using Obbezo.Components.QRScanner.ViewModels;
using Obbezo.Components.QRScanner.Views;
using Obbezo.Infraestructure.Imaging;
using Obbezo.Infraestructure.ViewModels;
using Obbezo.UI.Services;
using Xamarin.Essentials;
using Xamarin.Forms;

namespace Obbezo.Components.FacialRecognition.ViewModels {
    public class AddUserViewModel : BaseViewModel {
        readonly INavigation Navigation;
        readonly IFacialRecognitionUser User;
        readonly CachedProperty<SiteDetails> SiteDetailsStorage;
        readonly IImageResizer Resizer;

        /// <summary>
        /// Stays null until a scan has non-blank "cod", "suj" and "ide" values. OnPhotoTaken and
        /// OnPhotoAccepted do nothing while it is null.
        /// </summary>
        Dictionary<string, string> CurrentUser;
        /// <summary>
        /// Swapped with Interlocked.Exchange on every path, so whichever path releases the token
        /// first disposes it and later paths see null.
        /// </summary>
        private IDisposable FullScreenHandler;

        bool _canGoBack = true;
        View _mainContents;

        public bool CanGoBack {
            get => _canGoBack;
            set => SetProperty(ref _canGoBack, value);
        }

        public View MainContents {
            get => _mainContents;
            set => SetProperty(ref _mainContents, value);
        }

        /// <summary>
        /// Passed as is to the scanner view model and inverted for PhotoBooth, whose flag
        /// IRAccessViewModel fills from UseBackCamera.
        /// </summary>
        public bool PreferFrontCamera {
            get;
            set;
        } = true;

        public AddUserViewModel(INavigation navigation, CachedProperty<SiteDetails> siteDetailsStorage) {
            Navigation = navigation ?? throw new ArgumentNullException(nameof(navigation));
            SiteDetailsStorage = siteDetailsStorage ?? throw new ArgumentNullException(nameof(siteDetailsStorage));
            // Null when no IImageResizer is registered, in which case OnPhotoAccepted uploads the
            // captured bytes unresized.
            Resizer = DependencyProvider.Current.TryResolve<IImageResizer>();

            // Throws if IdentityService is null or its current user does not implement
            // IFacialRecognitionUser, so User is never null afterwards.
            User = IdentityService?.CurrentUser as IFacialRecognitionUser
                   ?? throw new InvalidOperationException("Unable to obtain user information.");
            // Accepting the legal text shows AddUserStep1, whose command starts the scan;
            // cancelling pops this page.
            _mainContents = new Legalese(
                accept: new Command(() => {
                    MainContents = new AddUserStep1(new Command(() => OnStartScan()));
                }),
                cancel: new Command(async () => await Navigation.PopAsync()));
        }

        void OnStartScan() {
            // A repeated start command while the scanner is already showing is ignored, so a
            // second scanner view model is not created.
            if (MainContents is Obbezo.Components.QRScanner.Views.GenericUserScannerView) {
                return;
            }

            MainContents = new GenericUserScannerView(
                new EmployeeAccessScannerViewModel(Navigation, SiteDetailsStorage, PreferFrontCamera) {
                    OnUserReading = OnUserReading,
                    ManualModeEnabled = false
                }
            );
        }

        void OnUserReading(Dictionary<string, string> userData) {
            if (userData == null) {
                return;
            }

            var userCode = userData.TryGetValue("cod");
            var userName = userData.TryGetValue("suj");
            var userId = userData.TryGetValue("ide");

            // A reading missing any of the three values is dropped and the scanner stays on
            // screen. For example, values for "cod" and "suj" with a blank "ide" leave CurrentUser
            // unchanged.
            if (userCode.IsNotNullOrWhitespace() && userName.IsNotNullOrWhitespace() && userId.IsNotNullOrWhitespace()) {
                CurrentUser = userData;
                MainContents = new AddUserStep2(
                    new AddUserStep2ViewModel {
                        UserName = userName,
                        UserId = userId,
                        Continue = new Command(() => OnTakePicture())
                    }
                );
            }
        }

        void OnTakePicture() {
            // A token still held from an earlier capture, as after a rejected photo, is swapped
            // out and disposed here, so at most one is held. If no IFullScreenActivator is
            // registered, null is stored.
            var prev = Interlocked.Exchange(ref FullScreenHandler, DependencyProvider.Current.TryResolve<IFullScreenActivator>()?.EnterFullScreen());
            prev?.Dispose();

            // The command receives the image as an object. Anything that is not a byte array
            // becomes null and is rejected by OnPhotoTaken.
            MainContents = new PhotoBooth(
                new Command(data => {
                    // IMPORTANT: 
                    // Before submitting the image data we should exit fullscreen, there's a bug 
                    // in Xamarin Android that can't return the camera preview while fullscreen
                    // is active.
                    prev = Interlocked.Exchange(ref FullScreenHandler, null);
                    prev?.Dispose();
                    OnPhotoTaken(data as byte[]);
                }),
                !PreferFrontCamera
            );
        }

        protected void OnPhotoTaken(byte[] imageData) {
            // Data under 128 bytes counts as no image.
            if (CurrentUser == null || imageData == null || imageData.Length < 128) {
                return;
            }

            // The stream factory builds a fresh MemoryStream on each call, so the preview can
            // reload the bytes. Accepting uploads on the main thread; rejecting calls
            // OnTakePicture, which enters full screen again for a retake.
            MainContents = new AcceptPhoto(
                ImageSource.FromStream(() => new MemoryStream(imageData)),
                result => {
                    if (result) {
                        MainThread.BeginInvokeOnMainThread(async () => await OnPhotoAccepted(imageData));
                    } else {
                        OnTakePicture();
                    }
                }
            );
        }

        protected async Task OnPhotoAccepted(byte[] imageData) {
            // The guard is repeated because this protected method can be reached without going
            // through OnPhotoTaken.
            if (CurrentUser == null || imageData == null || imageData.Length < 128) {
                return;
            }

            // Never set back to true here, because every path past this point ends by popping to
            // the root page.
            CanGoBack = false;

            try {
                const long MAX_OUTPUT_SIZE = 160000;
                const int COMPRESSION_QUALITY = 40;

                // Resize targets at most 160000 with quality 40. A null result returns early, but
                // the outer finally still waits and pops to root.
                if (Resizer != null) {
                    imageData = await Resizer.Resize(imageData, MAX_OUTPUT_SIZE, COMPRESSION_QUALITY);
                    if (imageData == null) {
                        return;
                    }
                }

                var processingViewModel = new ProcessingViewModel() {
                    Caption = Resources.AddUser.captionRegistering,
                    UserPicture = ImageSource.FromStream(() => new MemoryStream(imageData))
                };
                MainContents = new Processing(processingViewModel);

                try {
                    // OnUserReading only stores dictionaries with a non-blank "cod", so the
                    // indexer finds the key. A blank code would skip the upload and still set the
                    // complete caption.
                    var code = CurrentUser["cod"].NullIfEmptyOrWhitespace();
                    if (code != null) {
                        await User.RegisterUserPicture(code, imageData);
                    }

                    processingViewModel.Caption = Resources.AddUser.captionComplete;
                } catch (Exception ex) {
                    processingViewModel.ErrorMessage = ex.Message;
                } finally {
                    processingViewModel.IsBusy = false;
                }
            } finally {
                // Every path past the first guard, whether it succeeded, failed or aborted, leaves
                // the last screen up for two seconds and then pops to root on the main thread.
                await Task.Delay(2000);
                MainThread.BeginInvokeOnMainThread(() => Navigation.PopToRootAsync());
            }
        }        

        /// <summary>
        /// Releases the full-screen token if the page goes away during a capture.
        /// </summary>
        public void OnDisappearing() {
            var prev = Interlocked.Exchange(ref FullScreenHandler, null);
            prev?.Dispose();
        }
    }

    public class EmployeeAccessScannerViewModel : QRScannerViewModelBase {
        public Action<Dictionary<string, string>> OnUserReading {
            get;
            set;
        }

        public EmployeeAccessScannerViewModel(INavigation navigation, CachedProperty<SiteDetails> siteDetailsStorage, bool? preferFrontCamera = null)
            : base(navigation, siteDetailsStorage) {
            // A null preference defaults to the front camera.
            PreferFrontCamera = preferFrontCamera ?? true;
        }

        /// <summary>
        /// Passes each reading to the callback and always reports true; the callback itself does
        /// the checks on the values.
        /// </summary>
        protected override Task<bool> HandleReadingForUser(Dictionary<string, string> user) {
            OnUserReading?.Invoke(user);
            return Task.FromResult(true);
        }
    }
}
