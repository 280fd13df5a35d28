/*
 * Loads the compiled XAML layout for this panel and binds its controls to a caller-supplied view
 * model.
 */
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

using Obbezo.Components.FacialRecognition.Views.Resources;

namespace Obbezo.Components.FacialRecognition.Panels {
    [ XamlCompilation(XamlCompilationOptions.Compile) ]
    public partial class AddUserStep2 : ContentView {
        public AddUserStep2(AddUserStep2ViewModel model) {
            InitializeComponent();
            // Set after InitializeComponent, so the XAML-created controls exist when their
            // bindings resolve against the model.
            BindingContext = model;
        }
    }
}
