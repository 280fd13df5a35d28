/*
 * Base for face-recognition access screens that loop from optional instructions to the camera,
 * then to processing, then back. A captured photo is checked and resized, then sent with
 * Data.SiteId to User.RecognizeUser. The response can be replaced through OnServerResponseFilter
 * and is then matched to a worker record by its code. The worker record goes to
 * HandleReadingForUser and, if that accepts it, to OnAfterReading. Restart clears the shared
 * CurrentReading and shows the first screen. The constructor, OnAppearing, the back button and a
 * three-second timer after each attempt all call it. Subclasses adjust behaviour through
 * UseInstructionsScreen, UseBackCamera and the three virtual hooks.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Threading.Tasks;

using SolviTro.Core.Extensions;
using SolviTro.Core.Infraestructure;
using SolviTro.Core.Infraestructure.PicoIoC;

using CyneRex.Security.Identity;
using ServiceDefinitions.Server;
using Obbezo.UI.Services;
using Obbezo.Infraestructure.Imaging;
using Obbezo.Infraestructure.Workers;
using Obbezo.Infraestructure.ViewModels;
using Obbezo.Components.FacialRecognition.Models;
using Obbezo.Components.FacialRecognition.Panels;
using Obbezo.Components.FacialRecognition.ViewModels.Resources;

using Xamarin.Essentials;
using Xamarin.Forms;

namespace Obbezo.Components.FacialRecognition.ViewModels {
    public abstract class IRAccessViewModel<T>: SyncedAccessViewModelBase<T> where T : class, IFacialRecognitionUser {

        /// <summary>
        /// Static, so one value is shared by all instances with the same T. It is set only after
        /// HandleReadingForUser returns true, and Restart clears it.
        /// </summary>
        protected static CurrentReadingDetails CurrentReading;
        protected readonly INavigation Navigation;
        readonly IImageResizer Resizer;

        public virtual bool UseInstructionsScreen { 
            get => true; 
        }

        public virtual bool UseBackCamera { 
            get => false; 
        }

        public IRAccessViewModel(INavigation navigation, IIdentityService identityService)
            : base(identityService) {
            Navigation = navigation ?? throw new ArgumentNullException(nameof(navigation));
            Resizer = DependencyProvider.Current.TryResolve<IImageResizer>();
            // Restart queues its work on the main thread, so the first screen is chosen after
            // construction completes.
            Restart();
        }

        public override bool OnBackButtonPressed() {
            // On the instructions screen the press is reported as not handled. On any other screen
            // the flow restarts and the press is consumed.
            if (MainContents is PhotoInstructions) {
                return false;
            }

            Restart();
            return true;
        }

        public override void OnAppearing() {
            base.OnAppearing();
            Restart();

            // Asks the background job scheduler for permissions each time the page appears, if one
            // is registered.
            DependencyProvider.Current.TryResolve<IBackgroundJobScheduler>()?.RequestPermissions();
        }

        public override void OnDisappearing() {
            base.OnDisappearing();
            MainContents = null;
        }

        void Restart() {
            // All resets run on the main thread, so callers on timer or worker threads can call
            // Restart directly.
            MainThread.BeginInvokeOnMainThread(async () => {
                CurrentReading = null;
                IsBusy = false;
                if (UseInstructionsScreen) {
                    await OnPhotoInstructions();
                } else {
                    await OnTakePicture();
                }
            });
        }

        protected Task OnPhotoInstructions() {
            MainContents = new PhotoInstructions(
                new PhotoInstructionsViewModel {
                    IRMode = true,
                    Continue = new Command(async () => await OnTakePicture()),
                    AddUser = new Command(async () => await OnAddUser())
                }
            );

            return Task.CompletedTask;
        }

        protected Task OnTakePicture() {
            MainContents = new PhotoBooth(
                new Command(async args => await OnPhotoTaken(args as byte[])),
                UseBackCamera
            );

            return Task.CompletedTask;
        }

        protected async Task OnPhotoTaken(byte[] imageData) {
            // Needs at least 128 bytes of image and loaded Data with a non-blank site id. Anything
            // else restarts the flow silently.
            if (imageData == null || imageData.Length < 128 || Data == null || Data.SiteId.IsNullOrWhitespace()) {
                Restart();
                return;
            }

            const long MAX_OUTPUT_SIZE = 160000;
            const int COMPRESSION_QUALITY = 40;

            // Without a resizer the original bytes are sent. A null result from the resizer
            // restarts the flow.
            if (Resizer != null) {
                imageData = await Resizer.Resize(imageData, MAX_OUTPUT_SIZE, COMPRESSION_QUALITY);
            }
            if (imageData == null) {
                Restart();
                return;
            }                

            var processingViewModel = new ProcessingViewModel() {
                Caption = Resources.IRAccess.captionRecognizing,
                UserPicture = ImageSource.FromStream(() => new MemoryStream(imageData))
            };
            MainContents = new Processing(processingViewModel);

            try {
                var request = new RecognizeUserArguments(Data.SiteId, imageData);
                var tmpServerResponse = await User.RecognizeUser(request);

                var serverResponse = tmpServerResponse;
                // The filter may replace the response. A null from the filter keeps the original,
                // so returning null means no change.
                tmpServerResponse = await OnServerResponseFilter(request, serverResponse);
                serverResponse = tmpServerResponse ?? serverResponse;

                // No record for the returned code throws with a localized message, which the catch
                // shows on the processing screen.
                var workerData = Data.UserForCod(serverResponse.cod);
                if (workerData == null) {
                    throw new InvalidOperationException(Resources.IRAccess.errorDataNotFound);
                }

                // isEntering is true only when direccion_lectura is 1; any other value passes
                // false.
                if (await HandleReadingForUser(workerData, serverResponse.direccion_lectura == 1)) {
                    CurrentReading = new CurrentReadingDetails {
                        serverResponse = serverResponse,
                        userData = workerData,
                        userPicture = imageData
                    };

                    await OnAfterReading(CurrentReading);
                }
            } catch (Exception e) {
                MainThread.BeginInvokeOnMainThread(() => processingViewModel.ErrorMessage = e.Message);
            } finally {
                // Runs after success or failure. It clears both busy flags and restarts after
                // three seconds, and Restart moves itself back to the main thread whatever thread
                // the continuation uses.
                MainThread.BeginInvokeOnMainThread(() => {
                    processingViewModel.IsBusy = false;
                    IsBusy = false;

                    Task.Delay(3000).ContinueWith((t) => Restart());
                });
            }
        }

        /// <summary>
        /// The default accepts every reading, so CurrentReading is set and OnAfterReading runs.
        /// </summary>
        protected virtual Task<bool> HandleReadingForUser(Dictionary<string, string> user, bool isEntering) {
            return Task.FromResult(true);
        }

        protected virtual Task<LogUserAccessResponse> OnServerResponseFilter(RecognizeUserArguments request, LogUserAccessResponse response) {
            return Task.FromResult(response);
        }

        protected virtual Task OnAfterReading(CurrentReadingDetails reading) { 
            return Task.CompletedTask; 
        }

        /// <summary>
        /// Pushes on the application main page's navigation, not on the Navigation field. The
        /// add-user flow uses the same camera side as this screen.
        /// </summary>
        protected Task OnAddUser() {
            return Xamarin.Forms.Application.Current.MainPage.Navigation.PushAsync(
                new Views.AddUser(new AddUserViewModel(Xamarin.Forms.Application.Current.MainPage.Navigation, SiteDetailsStorage) {
                    PreferFrontCamera = !UseBackCamera
                })
            );
        }
    }
}
