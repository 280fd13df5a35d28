/*
 * Hosts a Xamarin.Forms page that binds to an optional view model and passes appearing,
 * disappearing and back-button events to it. While the page is shown it holds an ISleepLock
 * resolved from the dependency provider. The Appeared flag pairs each lock acquisition with one
 * release.
 */
using System;
using System.Threading;
using SolviTro.Core.Infraestructure.PicoIoC;
using Obbezo.Infraestructure.Power;
using Obbezo.UI.Forms;
using Xamarin.Forms;
using Xamarin.Forms.PlatformConfiguration.iOSSpecific;
using Xamarin.Forms.Xaml;

namespace MiriNex.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class MainPage : ContentPage
    {
        private IMainPageViewModel Model;
        private ISleepLock sleepLock;
        private int Appeared;

        /// <summary>
        /// Chains with a null model; every forwarded call uses ?. so a page without a model still
        /// works.
        /// </summary>
        public MainPage()
            : this((IMainPageViewModel)null)
        { }

        public MainPage(IMainPageViewModel viewModel)
        {
            InitializeComponent();

            // In the designer this block is skipped, so Model stays null there.
            if (!DesignMode.IsDesignModeEnabled)
            {
                On<Xamarin.Forms.PlatformConfiguration.iOS>().SetUseSafeArea(true);

                Model = viewModel;

                BindingContext = Model;
            }
        }

        /// <summary>
        /// The builder gets the page itself, so the model it returns can refer back to its page.
        /// </summary>
        public MainPage(Func<MainPage, IMainPageViewModel> viewModelBuilder)
        {
            InitializeComponent();

            if (!DesignMode.IsDesignModeEnabled)
            {
                On<Xamarin.Forms.PlatformConfiguration.iOS>().SetUseSafeArea(true);

                BindingContext = Model = viewModelBuilder(this);
            }
        }

        protected override void OnSizeAllocated(double width, double height)
        {
            base.OnSizeAllocated(width, height);

            DisplayOrientation.NotifyPageSize(width, height);
        }

        protected override void OnAppearing()
        {
            base.OnAppearing();
            Model?.OnAppearing();

            // Exchange returns the old flag, so only a 0-to-1 change resolves a lock; any lock
            // already stored is disposed.
            if (Interlocked.Exchange(ref this.Appeared, 1) == 0)
            {
                Interlocked.Exchange(ref this.sleepLock, DependencyProvider.Current.TryResolve<ISleepLock>())?.Dispose();
            }
        }

        protected override void OnDisappearing()
        {
            base.OnDisappearing();
            Model?.OnDisappearing();

            // Only a 1-to-0 change clears and disposes the stored lock, so a second disappear does
            // nothing.
            if (Interlocked.Exchange(ref this.Appeared, 0) == 1)
            {
                Interlocked.Exchange(ref this.sleepLock, null)?.Dispose();
            }
        }

        protected override bool OnBackButtonPressed()
        {
            // The model handles the press by returning true; false or a null model falls back to
            // the base behaviour.
            return (Model?.OnBackButtonPressed() ?? false) || base.OnBackButtonPressed();
        }
    }
}
