/*
 * Binds a QR scanner view model to this view and forwards appearing and disappearing as the view
 * gains or loses a parent, holding an ISleepLock from the dependency provider while attached.
 */
using SolviTro.Core.Infraestructure.PicoIoC;
using Obbezo.Components.QRScanner.ViewModels;
using Obbezo.Infraestructure.Power;
using System;
using System.Threading;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Obbezo.Components.QRScanner.Views
{
	[XamlCompilation(XamlCompilationOptions.Compile)]
	public partial class GenericUserScannerView : ContentView
	{
		private readonly QRScannerViewModelBase Model;

		private ISleepLock sleepLock;

		public GenericUserScannerView(QRScannerViewModelBase model)
		{
			Model = model ?? throw new ArgumentNullException(nameof(model));
			BindingContext = Model;
			InitializeComponent();
		}

		#region ILifeCycle

		protected override void OnParentSet()
		{
			base.OnParentSet();
			if (Parent != null) OnAppearing();
			else this.OnDisappearing();
		}

		public void OnAppearing()
		{
			// The atomic swap disposes any lock left from an earlier appearance, so repeated calls
			// hold at most one.
			Interlocked.Exchange(ref sleepLock, SolviTro.Core.Infraestructure.PicoIoC.DependencyProviderExtensions.TryResolve<ISleepLock>(DependencyProvider.Current))?.Dispose();
			Model?.OnAppearing();
		}

		public void OnDisappearing()
		{
			Model?.OnDisappearing();

			// Clearing the field first means a second call finds null and disposes nothing.
			Interlocked.Exchange(ref sleepLock, null)?.Dispose();
		}

		#endregion
	}
}
