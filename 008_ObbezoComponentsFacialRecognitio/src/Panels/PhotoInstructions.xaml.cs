/*
 * Shows photo instructions bound to a PhotoInstructionsViewModel, creating a default model with
 * IRMode on when none is supplied, then loading the compiled XAML layout.
 */
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Obbezo.Components.FacialRecognition.Panels
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class PhotoInstructions : ContentView
    {
        /// <summary>
        /// Passing null makes the other constructor build the default IR-mode model.
        /// </summary>
        public PhotoInstructions() : this(null)
        {
       
        }

        public PhotoInstructions(PhotoInstructionsViewModel model)
        {
            model = model ?? new PhotoInstructionsViewModel() { IRMode = true };
            this.BindingContext = model; 
            InitializeComponent();
        }
    }
}
