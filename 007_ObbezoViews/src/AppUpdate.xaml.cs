/*
 * Shows an app-update page whose icon comes from an embedded resource and whose Update command
 * asks the injected update service to update now; the page is its own binding context.
 */
using System;
using System.Reflection;
using Obbezo.Services;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Obbezo.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class AppUpdate : ContentPage
    {
        private readonly IAppUpdateService UpdateService;

        public ImageSource UpdateIcon { get; }
        public Command Update { get; }

        public AppUpdate(IAppUpdateService updateService)
        {
            UpdateService = updateService ?? throw new ArgumentNullException(nameof(updateService));

            UpdateIcon = ImageSource.FromResource("Obbezo.Resources.AppUpdateIconBlack.png", typeof(AppUpdate).GetTypeInfo().Assembly);
            Update = new Command(() => OnUpdate());

            // Set after UpdateIcon and Update are assigned, since these get-only properties never
            // raise change notifications.
            BindingContext = this;
            InitializeComponent();
        }

        private void OnUpdate()
        {
            UpdateService.UpdateNow();
        }
    }
}
