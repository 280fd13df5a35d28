/*
 * Compiled XAML view whose bindings read from the scanner view model handed to its constructor.
 */
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using Obbezo.Components.QRScanner.ViewModels;

namespace Obbezo.Components.QRScanner.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class ManualCodeView : ContentView
    {
        public ManualCodeView(QRScannerViewModelBase viewModel)
        {
            // Set before InitializeComponent so the XAML bindings already have this context when
            // they are created.
            BindingContext = viewModel;
            InitializeComponent();
        }
    }
}
