using CyneRex.Security.Identity;
using Obbezo.Infraestructure.ViewModels;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Obbezo.Views
{
	/// <summary>
	/// Shown to a user whose role has no screens in this app; all it offers is logging out.
	/// </summary>
	[XamlCompilation(XamlCompilationOptions.Compile)]
	public partial class UnsupportedRole : ContentPage
	{
		public UnsupportedRole(IIdentityService identityService)
		{
			BindingContext = new BaseViewModel(identityService);
			InitializeComponent();
		}
	}
}
