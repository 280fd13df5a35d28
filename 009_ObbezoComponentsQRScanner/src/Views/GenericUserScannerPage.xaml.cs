/*
 * Wraps a GenericUserScannerView built from the given view model as this page's content, and
 * passes the page's appearing and disappearing events on to that view.
 */
using Obbezo.Components.QRScanner.ViewModels;
using Obbezo.Components.QRScanner.Views;

using Xamarin.Forms;
using Xamarin.Forms.PlatformConfiguration;
using Xamarin.Forms.PlatformConfiguration.iOSSpecific;
using Xamarin.Forms.Xaml;

namespace Obbezo.Components.QRScanner.Views
{
	[XamlCompilation(XamlCompilationOptions.Compile)]
	public partial class GenericUserScannerPage: ContentPage
	{
		/// <summary>
		/// Mainpage for the Qr - page, using GenericUserScannerView 
		/// </summary>
		public GenericUserScannerPage(QRScannerViewModelBase model)
		{
			InitializeComponent();
			// Set after InitializeComponent, so it replaces any content the XAML created.
			this.Content = new GenericUserScannerView(model);
			On<iOS>().SetUseSafeArea(true);
		}

		protected override void OnAppearing()
		{
			// The view is reached through a cast, so the forwarding is skipped if Content is no
			// longer a GenericUserScannerView.
			base.OnAppearing();
			(Content as GenericUserScannerView)?.OnAppearing();
		}

		protected override void OnDisappearing()
		{
			base.OnDisappearing();
			(Content as GenericUserScannerView)?.OnDisappearing();
		}
	}
}
