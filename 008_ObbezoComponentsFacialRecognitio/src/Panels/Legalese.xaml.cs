/*
 * Shows a view whose XAML binds to caller-supplied accept and cancel commands, plus a terms
 * command that opens a license page when a license service resolves.
 */
using System;
using System.Windows.Input;
using SolviTro.Core.Infraestructure.PicoIoC;
using Obbezo.Services;
using Obbezo.Views;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Obbezo.Components.FacialRecognition.Panels
{
	[XamlCompilation(XamlCompilationOptions.Compile)]
	public partial class Legalese : ContentView
	{
		private readonly ILicenseAgreement LicenseAgreement;

		public ICommand Accept { get; }
		public ICommand Cancel { get; }
		public ICommand TermsAndConditions { get; }

		/// <summary>
		/// Sets no commands and no binding context.
		/// </summary>
		public Legalese()
		{
			InitializeComponent();
		}

		public Legalese(ICommand accept, ICommand cancel)
		{
			Accept = accept ?? throw new ArgumentNullException(nameof(accept));
			Cancel = cancel ?? throw new ArgumentNullException(nameof(cancel));

			LicenseAgreement = DependencyProvider.Current.TryResolve<ILicenseAgreement>();
			// If nothing resolves, TermsAndConditions stays null.
			if (LicenseAgreement != null)
				TermsAndConditions = new Command(async () => { await Navigation.PushAsync(new LicenseAgreement(LicenseAgreement)); });

			// Set before InitializeComponent so bindings resolve against these commands at once.
			BindingContext = this;

			InitializeComponent();
		}
	}
}
