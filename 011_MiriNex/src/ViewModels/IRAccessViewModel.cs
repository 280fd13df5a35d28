/*
 * Adapts the library's facial-recognition access view model for the main page. A data refresh
 * starts any delayed-transfer queue and then reloads the site details. When the server asks for
 * confirmation, the user is prompted and recognition is resent. Each reading is shown as a scan
 * result.
 */
using System;
using System.Threading.Tasks;
using SolviTro.Core.Infraestructure.PicoIoC;
using CyneRex.Security.Identity;
using ServiceDefinitions.Server;
using Obbezo.Components.FacialRecognition.Models;
using Obbezo.Components.FacialRecognition.ViewModels;
using Obbezo.Components.FacialRecognition.Views;
using Obbezo.Components.FacialRecognition.Panels;
using Xamarin.Forms;
using MiriNex.Views;

namespace MiriNex.ViewModels
{
    public class IRAccessViewModel: Obbezo.Components.FacialRecognition.ViewModels.IRAccessViewModel<IRole1User>, IMainPageViewModel
    {
        public IRAccessViewModel(INavigation navigation, IIdentityService identityService) : base(navigation, identityService) { }

        protected override async Task<SiteDetails> OnUpdateData(SiteDetails current, bool forced)
        {
            // The queue is optional. If none is registered, the null-conditional call does nothing
            // and the site details are still fetched.
            DependencyProvider.Current.TryResolve<IDelayedTransferQueue>()?.StartTransfer();
            return await User.GetSiteDetails();
        }

        protected override async Task<LogUserAccessResponse> OnServerResponseFilter(RecognizeUserArguments request, LogUserAccessResponse serverResponse)
        {
            // On a confirmation request the screen is cleared and a yes/no prompt is shown.
            // Recognition is then repeated with the answer, and that second response is returned
            // instead of the first.
            if (serverResponse.ConfirmationRequested)
            {                
                MainContents = null;
                var confirmation = await Application.Current.MainPage.DisplayAlert(Resources.GlobalStrings.captionConfirm, Resources.GlobalStrings.captionAreYouLeaving, Resources.GlobalStrings.cmdYes, Resources.GlobalStrings.cmdNo);
                // Yes is sent as 1 and No as 2.
                request.ConfirmationInfo = confirmation ? 1 : 2;
                return await NotifyUser(async () => await User.RecognizeUser(request ));
            }
            return serverResponse;
        }

        protected override Task OnAfterReading(CurrentReadingDetails reading)
        {
            // Notifies through the base class, then shows the reading as a scan result; nothing is
            // awaited, so a completed task is returned.
            base.Notify360User(reading);
            MainContents = new ScanResult(reading);
            return Task.CompletedTask;
        }

        bool IMainPageViewModel.IsBusy => IsBusy;
        System.Windows.Input.ICommand IMainPageViewModel.Logout => Logout;
        bool IMainPageViewModel.Online => Online;
        View IMainPageViewModel.MainContents => MainContents;
    }
}
