using System;
using System.Threading.Tasks;
using System.Windows.Input;
using SolviTro.Core.Infraestructure.PicoIoC;
using Obbezo.Services;
using Obbezo.Views;
using Xamarin.Forms;

using LoginResources = Obbezo.Views.Resources.Login;
using ResetPasswordResources = Obbezo.Views.Resources.ResetPassword;

namespace Obbezo.Infraestructure.ViewModels
{
    /// <summary>
    /// Shared by Login and ResetPassword, so the user name typed on one shows on the other.
    /// </summary>
    public class LoginViewModel : BaseViewModel
    {
        private readonly INavigation Navigation;
        private string _username;
        private string _password;

        public string Username
        {
            get => _username;
            set => SetProperty(ref _username, value);
        }

        public string Password
        {
            get => _password;
            set => SetProperty(ref _password, value);
        }

        public ICommand Login { get; }
        public ICommand BeginChangePassword { get; }
        public ICommand SendInstructions { get; }
        public ICommand ViewLicenseAgreement { get; }
        public ICommand GetHelpCommand { get; }

        /// <summary>
        /// Null in release builds, which hides the button.
        /// </summary>
        public ICommand ShowDebugSettings { get; }

        public LoginViewModel(INavigation navigation)
        {
            Navigation = navigation ?? throw new ArgumentNullException(nameof(navigation));

            Login = new Command(async () => await OnLogin());
            BeginChangePassword = new Command(async () => await Navigation.PushAsync(new ResetPassword(this)));
            SendInstructions = new Command(async () => await OnSendInstructions());
            ViewLicenseAgreement = new Command(async () => await OnViewLicenseAgreement());
            GetHelpCommand = new Command(() => Device.OpenUri(new Uri(LoginResources.urlSupportPage)));
#if DEBUG
            ShowDebugSettings = new Command(async () => await DebugSettings.Configure(Navigation));
#endif
        }

        private Task OnLogin() => WithUsername(async username =>
        {
            var user = await NotifyUser(() => IdentityService.Login(username, Password ?? string.Empty));

            // The app picks the page for the new user's role.
            if (user != null)
                (Application.Current as IFlowNotification)?.FlowComplete();
        });

        private Task OnSendInstructions() => WithUsername(async username =>
        {
            var sent = await NotifyUser(async () =>
            {
                await IdentityService.ForgotPassword(username);
                return true;
            });

            if (sent)
            {
                await Application.Current.MainPage.DisplayAlert(ResetPasswordResources.Title, ResetPasswordResources.captionInstructionsSent, ResetPasswordResources.cmdOk);
                await Navigation.PopAsync();
            }
        });

        /// <summary>
        /// Runs the action with the trimmed user name while busy; ignored while already busy.
        /// </summary>
        private async Task WithUsername(Func<string, Task> action)
        {
            if (IsBusy)
                return;

            IsBusy = true;
            try
            {
                await action(Username?.Trim());
            }
            finally
            {
                IsBusy = false;
            }
        }

        private async Task OnViewLicenseAgreement()
        {
            var license = DependencyProvider.Current.TryResolve<ILicenseAgreement>();

            if (license != null)
                await Navigation.PushAsync(new LicenseAgreement(license));
        }
    }
}
