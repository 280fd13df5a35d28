/*
 * Chooses the app's root page from the license state and the signed-in user, and rebuilds it
 * whenever a flow reports completion through IFlowNotification. SetUIFlow starts an update check
 * on a background task without awaiting it, then sets MainPage from GetView, falling back to
 * UnsupportedRole when GetView returns null. Sleep and resume are forwarded to the current page if
 * it implements IAppLifecycleReceiver, and toggle the background job scheduler when one is
 * registered.
 */
using System;
using System.Diagnostics.CodeAnalysis;
using System.Threading.Tasks;
using SolviTro.Core.Infraestructure;
using SolviTro.Core.Infraestructure.PicoIoC;
using Obbezo.Components.QRScanner;
using Obbezo.Infraestructure;
using Obbezo.Infraestructure.Forms;
using Obbezo.Infraestructure.ViewModels;
using Obbezo.Infraestructure.Workers;
using Obbezo.Resources;
using Obbezo.Services;
using Obbezo.Views;
using Obbezo.Components.FacialRecognition;
using CyneRex.Security;
using CyneRex.Security.Identity;
using MiriNex.Views;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using MiriNex.ViewModels;

namespace MiriNex {
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class App : Application, IFlowNotification {

        protected readonly IIdentityService IdentityService;


        /// <summary>
        /// Unwraps a NavigationPage to the page on top of its stack; any other root page is
        /// returned as is.
        /// </summary>
        public Page CurrentPage => (MainPage as NavigationPage)?.CurrentPage ?? MainPage;


        public App() {
            IdentityService = DependencyProvider.Current.Resolve<IIdentityService>();
            InitializeComponent();
        }


        protected override void OnStart() {
            SetUIFlow();
        }


        protected override void OnSleep() {
            (CurrentPage as IAppLifecycleReceiver)?.OnSuspend();
            // The scheduler runs only while the app sleeps: it is started here and stopped again
            // in OnResume.
            DependencyProvider.Current.TryResolve<IBackgroundJobScheduler>()?.StartService();
            base.OnSleep();
        }

        protected override void OnResume() {
            (CurrentPage as IAppLifecycleReceiver)?.OnResume();
            DependencyProvider.Current.TryResolve<IBackgroundJobScheduler>()?.StopService();
            base.OnResume();
        }


        protected void SetUIFlow() {
            Task.Run(async () => {
                var updateService = DependencyProvider.Current.TryResolve<IAppUpdateService>();
                if (updateService != null) await updateService.VerifyAppUpdates(this);
            });

            MainPage = GetView() ?? new UnsupportedRole(null);

        }

        public Page GetView() {
            // A non-null license page takes precedence over the login and role checks.
            var licenseAgreement = LicenseAgreement.GetPage(this, null);
            if (licenseAgreement != null) {
                return new NavigationPage(licenseAgreement);
            }

            var user = IdentityService.CurrentUser;

            if (user == null) {
                return new NavigationPage(new Login());
            }

            // Only employees get a view here; any other role returns null, which SetUIFlow
            // replaces with UnsupportedRole.
            if (user.Role == Role.EMPLOYEE) {
                return new NavigationPage(new MainPage(form =>
                {
                    // A missing config file counts as facial recognition being off, so the QR view
                    // model is used.
                    var isFacialRecognitionActive = user.ConfigFile?.FacialRecognition ?? false;
                    if (!isFacialRecognitionActive)
                        return new QRAccessViewModel(IdentityService);

                  return new IRAccessViewModel(form.Navigation, IdentityService);
                }));
            }
            return null;
        }

        void IFlowNotification.FlowComplete() {
            // Runs the whole selection again, so the next step is chosen from the current license
            // and user state.
            SetUIFlow();
        }
    }
}
