/*
 * Builds the reset-password page from compiled XAML and binds it to the caller's login view model.
 */
namespace Obbezo.Views
{
    using Obbezo.Infraestructure.ViewModels;
    using Xamarin.Forms;
    using Xamarin.Forms.Xaml;

    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class ResetPassword
    {
        #region Constructors

        public ResetPassword(LoginViewModel model)
        {
            // The context is set before the XAML loads, so its bindings resolve against this model
            // from the start.
            this.BindingContext = model;
            this.InitializeComponent();
        }

        #endregion
    }
}
