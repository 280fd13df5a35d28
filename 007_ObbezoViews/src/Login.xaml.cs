/*
 * Login page built from compiled XAML; at runtime it binds a LoginViewModel that receives this
 * page's navigation, and it reports every new page size to DisplayOrientation.
 */
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using Obbezo.Infraestructure.ViewModels;
using Obbezo.UI.Forms;

namespace Obbezo.Views
{
	[XamlCompilation(XamlCompilationOptions.Compile)]
	public partial class Login : ContentPage
	{
		public Login ()
		{
			InitializeComponent ();

			// In the XAML designer, no view model is created, so the page renders unbound.
			if(DesignMode.IsDesignModeEnabled == false)
			this.BindingContext = new LoginViewModel(this.Navigation);
		}

        protected override void OnSizeAllocated(double width, double height)
        {
            // Runs before the base layout on each size change.
            DisplayOrientation.NotifyPageSize(width, height);
            base.OnSizeAllocated(width, height);
        }
    }
}
