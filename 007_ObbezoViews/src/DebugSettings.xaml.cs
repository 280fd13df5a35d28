/*
 * Provides a modal page for editing the service and websocket URLs, starting from the addresses in
 * the shared ServerConfiguration.Current. The static Apply method reads overrides saved in
 * preferences and copies them into that configuration. The page's apply command checks both URLs,
 * sets each override (null when it equals the default), stores the pair only when both overrides
 * are set, and otherwise clears the stored entry.
 */
using System;
using System.Threading.Tasks;
using CyneRex.Server;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using Xamarin.Essentials;
using ServiceDefinitions.Server;
using SolviTro.Core.Extensions;

namespace Obbezo.Views
{
	[XamlCompilation(XamlCompilationOptions.Compile)]
	public partial class DebugSettings : ContentPage
	{
		const string DebugSettingsKey = "__DebugSettings";
		private readonly IServerConfiguration Configuration;
		private string _serviceUrl;
		private string _webSocketUrl;

		public string ServiceUrl
		{
			get => _serviceUrl;
			set
			{
				_serviceUrl = value;
				OnPropertyChanged(nameof(ServiceUrl));
			}
		}

		public string WebSocketUrl
		{
			get => _webSocketUrl;
			set
			{
				_webSocketUrl = value;
				OnPropertyChanged(nameof(WebSocketUrl));
			}
		}

		public Command ApplyNewSettings { get; }
		public Command RestoreDefaults { get; }

		#region public methods
		public static void Apply()
		{
			// When the key is missing, the chain yields null, so nothing is deserialized and the
			// current overrides stay as they are.
			var settings = Preferences.Get(DebugSettingsKey, default(string))?.DeserializeAs<Settings>();

			if (settings == null)
				return;

			ServerConfiguration.Current.OverrideServiceUri = settings.ServiceUrl;
			ServerConfiguration.Current.OverrideWebSocketUri = settings.WebSocketUrl;
		}

		public static Task Configure(INavigation navigation)
		{
			return navigation.PushModalAsync(new DebugSettings());
		}
   #endregion

		public DebugSettings()
		{
			Configuration = ServerConfiguration.Current;

			_serviceUrl = Configuration.ServiceUri?.ToString();
			_webSocketUrl = Configuration.WebSocketUri?.ToString();

			ApplyNewSettings = new Command(async () => await OnApplyNewSettings());
			RestoreDefaults = new Command(OnRestoreDefaults);

			// The binding context is set before InitializeComponent so the XAML bindings resolve
			// against this page's properties.
			BindingContext = this;
			InitializeComponent();
		}

		private void OnRestoreDefaults()
		{
			ServiceUrl = Configuration.DefaultServiceUri.ToString();
			WebSocketUrl = Configuration.DefaultWebSocketUri.ToString();
		}

		private async Task OnApplyNewSettings()
		{
			var newServiceUrl = ServiceUrl?.TryParseUri();

			// A URL equal to its default becomes a null override, so entering exactly the default
			// service URL clears that override.
			if (newServiceUrl != null)
				Configuration.OverrideServiceUri = newServiceUrl.ToString() == Configuration.DefaultServiceUri.ToString() ? null : newServiceUrl;
			else
			{
				// Checking stops at the first invalid URL, and a service override already set
				// above stays in Configuration.
				await DisplayAlert("Error", "La Url de servicios no es válida", "Ok");

				return;
			}

			var newWebSocketUrl = WebSocketUrl?.TryParseUri();

			if (newWebSocketUrl != null)
				Configuration.OverrideWebSocketUri = newWebSocketUrl.ToString() == Configuration.DefaultWebSocketUri.ToString() ? null : newWebSocketUrl;
			else
			{
				await DisplayAlert("Error", "La Url de websockets no es válida", "Ok");

				return;
			}

			// If either override is null, the stored entry is removed, so Apply will later restore
			// neither override even if the other one is still set now.
			if (Configuration.OverrideServiceUri != null && Configuration.OverrideWebSocketUri != null)
			{
				var settings = new Settings
				{
					ServiceUrl = Configuration.OverrideServiceUri,
					WebSocketUrl = Configuration.OverrideWebSocketUri
				};

				Preferences.Set(DebugSettingsKey, settings.Serialize());
			}
			else
				Preferences.Remove(DebugSettingsKey);

			await Navigation.PopModalAsync();
		}

		/// <summary>
		/// This is the shape serialized under DebugSettingsKey and read back by Apply.
		/// </summary>
		private class Settings
		{
			public Uri ServiceUrl { get; set; }
			public Uri WebSocketUrl { get; set; }
		}
	}
}
