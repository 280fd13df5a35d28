using System;
using System.Collections.Generic;
using System.Runtime.CompilerServices;
using System.Threading.Tasks;
using System.Windows.Input;
using SolviTro.Core.Infraestructure.PicoIoC;
using CyneRex.Security.Identity;
using CyneRex.Server;
using Xamarin.Forms;

using BaseViewModelResources = Obbezo.Infraestructure.ViewModels.Resources.BaseViewModel;

namespace Obbezo.Infraestructure.ViewModels
{
    public class BaseViewModel : NotifyPropertyChangedImpl
    {
        protected IIdentityService IdentityService { get; }

        private bool _isBusy;
        public bool IsBusy
        {
            get => _isBusy;
            set => SetProperty(ref _isBusy, value);
        }

        public ICommand Logout { get; }

        /// <summary>
        /// Without an identity service the registered one is used.
        /// </summary>
        public BaseViewModel()
            : this(null)
        { }

        public BaseViewModel(IIdentityService identityService)
        {
            IdentityService = identityService ?? DependencyProvider.Current.TryResolve<IIdentityService>();
            Logout = new Command(async () => await OnLogout());
        }

        /// <summary>
        /// Returns true and notifies only when the value changed.
        /// </summary>
        protected bool SetProperty<T>(ref T storage, T value, [CallerMemberName] string propertyName = null)
        {
            if (EqualityComparer<T>.Default.Equals(storage, value))
                return false;

            storage = value;
            OnPropertyChanged(propertyName);
            return true;
        }

        public void NotifyAll() => OnPropertyChanged(string.Empty);

        /// <summary>
        /// Runs a server call; a failure is shown to the user in an alert and default is returned.
        /// </summary>
        protected async Task<T> NotifyUser<T>(Func<Task<T>> call)
        {
            try
            {
                return await call();
            }
            catch (Exception e)
            {
                // Server errors carry a message for the user; anything else is reported as a
                // failed communication.
                var message = e is ServiceException ? e.Message : BaseViewModelResources.errConnection;
                await ShowError(message);
                return default;
            }
        }

        protected Task ShowError(string message)
            => Device.InvokeOnMainThreadAsync(() => Application.Current.MainPage.DisplayAlert(BaseViewModelResources.errTitle, message, BaseViewModelResources.cmdOk));

        private async Task OnLogout()
        {
            if (IdentityService != null)
                await IdentityService.Logout();

            (Application.Current as IFlowNotification)?.FlowComplete();
        }
    }
}
