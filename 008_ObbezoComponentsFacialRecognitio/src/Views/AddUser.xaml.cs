/*
 * Hosts a Xamarin.Forms page bound to a caller-supplied AddUserViewModel, reports each allocated
 * size to DisplayOrientation, and notifies the view model when the page disappears.
 */
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using Xamarin.Forms.PlatformConfiguration.iOSSpecific;

using Obbezo.UI.Forms;
using Obbezo.Components.FacialRecognition.ViewModels;

namespace Obbezo.Components.FacialRecognition.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class AddUser : ContentPage
    {
        public AddUser()
            : this((AddUserViewModel)null) { }

        public AddUser(AddUserViewModel model)
        {
            // The model is skipped in design mode. It is assigned before InitializeComponent so
            // XAML bindings resolve against it from the start.
            if (!DesignMode.IsDesignModeEnabled && model != null)
            {
                BindingContext = model;
            }

            InitializeComponent();
        }

        protected override void OnSizeAllocated(double width, double height)
        {
            base.OnSizeAllocated(width, height);
            DisplayOrientation.NotifyPageSize(width, height);
        }

        protected override void OnDisappearing()
        {
            base.OnDisappearing();

            // Skipped when the binding context is null or of another type.
            if (BindingContext is AddUserViewModel tModel)
            {
                tModel.OnDisappearing();
            }
        }
    }
}
