/*
 * Runs a QR-based access check as a sequence of screens placed in MainContents. A start view opens
 * a scanner, and the scanned user data becomes the current reading. An optional photo is taken and
 * resized, and the reading is then logged with the server. If the server asks for confirmation,
 * the user gets a yes/no prompt and the request is resent. The result stays on screen for three
 * seconds before Restart returns to the start view.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using System.Windows.Input;
using SolviTro.Core.Infraestructure.PicoIoC;
using Obbezo.Components.FacialRecognition.Models;
using Obbezo.Components.FacialRecognition.Panels;
using Obbezo.Components.FacialRecognition.ViewModels;
using Obbezo.Components.QRScanner.ViewModels;
using Obbezo.Components.QRScanner.Views;
using Obbezo.Infraestructure.Imaging;
using ServiceDefinitions.Server;
using CyneRex.Security.Identity;
using MiriNex.Views;
using MiriNex.Views.Panels;
using Xamarin.Forms;

namespace MiriNex.ViewModels
{
    public class QRAccessViewModel : SyncedAccessViewModelBase<IRole1User>, IMainPageViewModel
    {
        /// <summary>
        /// Static, so one reading is shared by every instance of this view model; each scan
        /// replaces it and every later step reads from it.
        /// </summary>
        static CurrentReadingDetails CurrentReading;

        private readonly IImageResizer Resizer;
        public QRAccessViewModel(IIdentityService identityService) : base(identityService)
        {
            // The resizer is optional. OnPhotoTaken checks it for null and, without one, stores
            // the photo at its original size.
            Resizer = DependencyProvider.Current.TryResolve<IImageResizer>();
            TakePhoto = new Command(async () => { await OnTakePicture(); });
            PhotoTaken = new Command(async (data) => { await OnPhotoTaken(data as byte[]); });
            // Starts on the QR start view, whose command opens the scanner; Restart builds this
            // same view again.
            MainContents = new QRStart(new Command(() => OnStartScan()));
        }

        public ICommand TakePhoto { get; }
        public ICommand PhotoTaken { get; }

        public override bool OnBackButtonPressed()
        {
            // On the start view, false is returned and the press is left unhandled. On any other
            // screen, the flow resets to the start and true is returned.
            if (MainContents is QRStart)
                return false;
            Restart();
            return true;
        }

        protected void OnStartScan()
        {
            // A repeated start while the scanner is shown is ignored, so the open scanner is not
            // replaced.
            if (MainContents is GenericUserScannerView)
                return;

            MainContents = new GenericUserScannerView(new EmployeeAccessScannerViewModel(Application.Current.MainPage.Navigation, SiteDetailsStorage)
            {
                OnUserReading = OnUserReading,
                ManualModeEnabled = false
            });
        }

        protected void OnUserReading(Dictionary<string, string> userData)
        {            
            // A null reading is ignored and leaves the screen and the previous reading as they
            // are.
            if (userData == null)
                return;
            CurrentReading = new CurrentReadingDetails
            {
                userData = userData
            };
            // A missing config or an unset flag counts as no photo required. The send is then
            // queued on the main thread without a picture.
            if (User.ConfigFile?.PhotoRequired == true)
            {
                // Continue runs TakePhoto, which opens the photo booth. The booth's PhotoTaken
                // command leads to OnPhotoTaken and then OnSend.
                MainContents = new PhotoInstructions(new PhotoInstructionsViewModel() { IRMode = false, Continue = TakePhoto });
            }
            else Device.BeginInvokeOnMainThread(async () => { await OnSend(); });            
        }

        protected Task OnTakePicture()
        {
            // Without a current reading there is nothing to attach a photo to, so the screen stays
            // as it is.
            if (CurrentReading != null)
            {
                MainContents = new PhotoBooth(PhotoTaken, false);
            }
            return Task.CompletedTask;
        }

        protected async Task OnPhotoTaken(byte[] imageData)
        {
            // Images under 128 bytes are dropped. For example, a 100-byte capture returns here
            // without sending, leaving the booth on screen.
            if (CurrentReading == null || imageData == null || imageData.Length < 128)
                return;
            if (Resizer != null)
            {
                imageData = await Resizer.Resize(imageData, 160000, 40);
            }
            // The stored bytes are the resized ones when a resizer exists.
            CurrentReading.userPicture = imageData;
            await OnSend();
        }
        protected async Task OnSend()
        {
            if (CurrentReading == null || CurrentReading.userData == null)
                return;
            // IsBusy stays true through both server calls and the confirmation prompt, and is
            // cleared before the result is shown.
            IsBusy = true;
            try
            {
                var request = new LogUserAccessRequest (CurrentReading.userData)
                {
                    UserImage = CurrentReading.userPicture
                };
                CurrentReading.serverResponse = await NotifyUser(async () => await User.LogUserAccess(request));
                // On a confirmation request the screen is cleared and the user answers a yes/no
                // prompt. The same request object is then resent, and the second response replaces
                // the first.
                if (CurrentReading.serverResponse.ConfirmationRequested)
                {
                    MainContents = null;
                    var confirmation = await Application.Current.MainPage.DisplayAlert(Resources.GlobalStrings.captionConfirm, Resources.GlobalStrings.captionAreYouLeaving, Resources.GlobalStrings.cmdYes, Resources.GlobalStrings.cmdNo);
                    // Yes is sent as 1 and No as 2.
                    request.ConfirmationInfo = confirmation ? 1 : 2;
                    CurrentReading.serverResponse = await NotifyUser(async () => await User.LogUserAccess(request));
                }
                Notify360User(CurrentReading);
                IsBusy = false;
                MainContents = new ScanResult(CurrentReading);
                // Keeps the result visible for 3000 ms before the finally block resets the screen.
                await Task.Delay(3000);
            }
            finally
            {
                // Runs even if a server call or the prompt throws, so every exit past the guard
                // brings back the start view and clears IsBusy.
                Restart();
            }
        }

        protected void Restart()
        {
            MainContents = new QRStart(new Command(() => OnStartScan()));
            IsBusy = false;
        }

        protected override async Task<SiteDetails> OnUpdateData(SiteDetails current, bool forced)
        {
            // Starts any registered delayed-transfer queue before fetching site details from User.
            DependencyProvider.Current.TryResolve<IDelayedTransferQueue>()?.StartTransfer();
            return await User.GetSiteDetails();
        }

        /// <summary>
        /// Explicit members hand the inherited state to the main page through the interface.
        /// </summary>
        bool IMainPageViewModel.IsBusy => IsBusy;
        ICommand IMainPageViewModel.Logout => Logout;
        bool IMainPageViewModel.Online => Online;
        View IMainPageViewModel.MainContents => MainContents;
    }
}
