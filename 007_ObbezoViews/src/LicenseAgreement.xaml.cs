/*
 * Shows a license agreement page in a web view and records which license version the user
 * accepted. GetPage returns null when no license is resolved or the stored accepted version is
 * already at or above the license version. Otherwise it builds a page that loads the agreement
 * into WebBrowser, choosing a translated file for non-Spanish cultures. Accept is enabled only
 * once the page has loaded and the checkbox is confirmed, and accepting writes the version to a
 * file in app data.
 */
using System;
using System.Globalization;
using System.IO;
using System.Threading.Tasks;

using SolviTro.Core.Extensions;
using SolviTro.Core.Infraestructure.PicoIoC;

using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

using Obbezo.Infraestructure.ViewModels;
using Obbezo.Services;

using LicenseAgreementResources = Obbezo.Views.Resources.LicenseAgreement;

namespace Obbezo.Views
{
	[XamlCompilation(XamlCompilationOptions.Compile)]
	public partial class LicenseAgreement : ContentPage
	{
		public static ContentPage GetPage(IFlowNotification navigationFlow, ILicenseAgreement license = null)
		{
			if (navigationFlow == null)
				throw new ArgumentNullException(nameof(navigationFlow));

			if (license == null)
				license = DependencyProvider.Current.TryResolve<ILicenseAgreement>();

			if (license == null)
				return null;

			// With nothing stored, GetValueOrDefault gives 0, so a license of version 0 or lower
			// counts as already accepted; a stored 2 against a license 3 shows the page.
			if (AcceptedLicenseStorage.AcceptedLicenseVersions.GetValueOrDefault() >= license.Version)
				return null;

			return new LicenseAgreement(license, navigationFlow);
		}

		/// <summary>
		/// The public constructor passes no flow, so that page can never accept.
		/// </summary>
		public bool IsReadOnly { get => (NavigationFlow == null); }

		public Command Accept { get; }

		private readonly IFlowNotification NavigationFlow;
		private readonly ILicenseAgreement LicenseAgreementDetails;

		private bool _isLoaded;
		public bool IsLoaded
		{
			get => _isLoaded;
			private set
			{
				_isLoaded = value;
				OnPropertyChanged();
				// Accept reads IsLoaded in its CanExecute check, so the button state must be
				// refreshed on every change.
				Accept.ChangeCanExecute();
			}
		}

		private bool _confirmCheckbox;
		public bool ConfirmCheckbox
		{
			get => _confirmCheckbox;
			set
			{
				_confirmCheckbox = value;
				Accept.ChangeCanExecute();
			}
		}


		public LicenseAgreement(ILicenseAgreement agreement)
			: this(agreement, null) 
		{ }

		protected LicenseAgreement(ILicenseAgreement agreement, IFlowNotification navigationFlow)
		{
			NavigationFlow = navigationFlow;
			LicenseAgreementDetails = agreement ?? throw new ArgumentNullException(nameof(agreement));

			// Accept is created before InitializeComponent because the IsLoaded and
			// ConfirmCheckbox setters and the XAML bindings use it.
			Accept = new Command(
				() => { // Execute
						OnAccept();
				},
				() => { // CanExecute
						return (!IsReadOnly && IsLoaded && ConfirmCheckbox);
				}
			);

			BindingContext = this;
			InitializeComponent();
			InitAsync();
		}

		private async void InitAsync()
		{
			try
			{
				IsBusy = true;
				// The handler is attached before Source is set so that the navigation result is
				// not missed; any result clears IsBusy.
				WebBrowser.Navigated += async (o, e) =>
				{
					IsBusy = false;
					if (e.Result == WebNavigationResult.Success)
					{
						IsLoaded = true;
					}
					else
					{
						await ShowDownloadErrorAsync();
					}
				};
				WebBrowser.Source = FixLicenseAgreementUri(LicenseAgreementDetails.LicenseAgreementSource);
			}
			catch (Exception)
			{
				IsBusy = false;
				await ShowDownloadErrorAsync();
			}
		}

		private void OnAccept()
		{
			AcceptedLicenseStorage.AcceptedLicenseVersions = LicenseAgreementDetails.Version;

			NavigationFlow?.FlowComplete();
		}

		private Uri FixLicenseAgreementUri(Uri originalUri, CultureInfo forCulture = null)
		{
			if (originalUri == null)
				throw new ArgumentNullException(nameof(originalUri));

			if(forCulture == null)
				forCulture = CultureInfo.CurrentCulture;

			//El contenido es en Español, en el mejor de los casos hay que traducirlo.
			if (String.Compare(forCulture.TwoLetterISOLanguageName, "es", true) == 0)
				return originalUri;

			var pathSegments = originalUri.Segments;
			var fileName = Path.GetFileNameWithoutExtension(pathSegments[pathSegments.Length - 1]);
			var extensions = Path.GetExtension(pathSegments[pathSegments.Length - 1]);

			// For example, a last segment of "terms.html" becomes "terms_eng-GB.html".
			pathSegments[pathSegments.Length - 1] = fileName + "_eng-GB" + extensions;

			// Segments keep their slashes, so joining them rebuilds the full path.
			return new UriBuilder(originalUri) { Path = String.Concat(pathSegments) }.Uri;
		}

		private async Task ShowDownloadErrorAsync()
		{
			await DisplayAlert(LicenseAgreementResources.errDownloadErrorTitle, LicenseAgreementResources.errUnableToDownload, LicenseAgreementResources.cmdOk);

			// With a navigation flow, the page is part of a required flow, so a failed download
			// ends the app; the read-only page is just popped.
			if (NavigationFlow != null)
			{
				MainThread.BeginInvokeOnMainThread(() =>
				{
					Environment.Exit(0);
				});
			}
			else
			{
				await Navigation.PopAsync();
			}
		}

		private static class AcceptedLicenseStorage
		{
			private const String AcceptedLicenseVersionKey = "AcceptedLicenseVersion";
			private static readonly String FileName = Path.Combine(FileSystem.AppDataDirectory, nameof(AcceptedLicenseVersionKey));
			private static int? _acceptedLicenseVersion;
			
			public static int? AcceptedLicenseVersions
			{
				get
				{
					try
					{
						// The value is cached after the first successful read, and a missing or
						// unreadable file leaves it null.
						_acceptedLicenseVersion = _acceptedLicenseVersion ?? File.ReadAllText(FileName)?.DeserializeAs<Data>()?.AcceptedLicenseVersion;
					}
					catch (Exception)
					{ 
						/* ignore */
					}

					return _acceptedLicenseVersion;
				}

				set
				{
					// A null value is not written.
					if (value.HasValue)
					{
						try
						{
							File.WriteAllText(FileName, new Data { AcceptedLicenseVersion = value.Value }.Serialize());
							// Clearing the cache makes the next read reload the value from the
							// file.
							_acceptedLicenseVersion = null;
						}
						catch (Exception)
						{
							/* ignore */
						}
					}
				}
			}

			private class Data
			{
				public int AcceptedLicenseVersion { get; set; }
			}
		}
	}
}
