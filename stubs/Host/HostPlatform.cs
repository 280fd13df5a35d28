// Stands in for the phone's Forms platform (Forms.Init and the renderers of 001's Android start):
// sets up the platform services, the app store and the phone's tone, screen lock and full screen on
// a main loop, shows each page the app puts on screen (enabled, appearing and disappearing), loads
// its web views over HTTP, and hands its alerts to whoever answers them (the text UI or a test).
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Net.Http;
using System.Reflection;
using System.Runtime.CompilerServices;
using System.Threading;
using Obbezo.Infraestructure.Audio;
using Obbezo.Infraestructure.Power;
using Obbezo.Services;
using Obbezo.UI.Services;
using SolviTro.Core.Infraestructure.PicoIoC;
using Xamarin.Forms;
using Xamarin.Forms.Internals;

namespace Stubs.Host
{
    public static class HostPlatform
    {
        private static readonly object sync = new object();
        private static readonly HttpClient Http = new HttpClient();
        private static readonly PropertyInfo IsPlatformEnabledProperty = typeof(VisualElement).GetProperty("IsPlatformEnabled", BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic);
        private static readonly List<HostAlert> alerts = new List<HostAlert>();
        private static readonly ConditionalWeakTable<WebView, string> webContents = new ConditionalWeakTable<WebView, string>();
        private static Page visiblePage;

        /// <summary>
        /// The phone's UI thread; set by Init.
        /// </summary>
        public static MainLoop Loop { get; private set; }

        /// <summary>
        /// Where web pages are fetched from: the scheme, host and port of every page address are
        /// replaced by this one's (MIRINEX_WEB_ROOT, e.g. http://127.0.0.1:5000). Null keeps the
        /// addresses as they are.
        /// </summary>
        public static Uri WebRoot { get; set; } = Environment.GetEnvironmentVariable("MIRINEX_WEB_ROOT") is string root && root.Trim().Length > 0 ? new Uri(root) : null;

        /// <summary>
        /// Addresses the app asked the phone to open (Device.OpenUri), in order.
        /// </summary>
        public static List<Uri> OpenedUris { get; } = new List<Uri>();

        public static event Action<Uri> UriOpened;
        public static event Action Quit;
        /// <summary>
        /// What the phone does for the app, e.g. "beeps".
        /// </summary>
        public static event Action<string> PhoneActed;

        /// <summary>
        /// Sets up Forms on the main loop: Android platform services, phone idiom, system resources,
        /// the app store, tone, screen lock (a fresh one on each resolve) and full screen,
        /// Xamarin.Essentials' main thread and the alert hook. Later calls do nothing.
        /// </summary>
        public static void Init()
        {
            lock (sync)
            {
                if (Loop != null)
                    return;

                var loop = new MainLoop();
                loop.Invoke(() =>
                {
                    // The phone's language: Spanish unless MIRINEX_CULTURE says otherwise.
                    var culture = CultureInfo.GetCultureInfo(Environment.GetEnvironmentVariable("MIRINEX_CULTURE") is string name && name.Trim().Length > 0 ? name : "es-CL");
                    CultureInfo.CurrentCulture = culture;
                    CultureInfo.CurrentUICulture = culture;
                });

                Device.PlatformServices = new HostPlatformServices(loop);
                Device.Info = new HostDeviceInfo();
                Device.SetIdiom(TargetIdiom.Phone);
                DependencyService.Register<ISystemResourcesProvider, HostSystemResources>();
                DependencyProvider.Current.Register<IAppStore>(new HostAppStore());
                DependencyProvider.Current.Register<IToneGenerator>(new HostToneGenerator());
                DependencyProvider.Current.Register<ISleepLock>(() => new HostSleepLock());
                DependencyProvider.Current.Register<IFullScreenActivator>(new HostFullScreen());
                Xamarin.Essentials.MainThread.Context = loop;
                MessagingCenter.Subscribe<Page, AlertArguments>(sync, Page.AlertSignalName, OnAlert);
                loop.Idle += ShowPages;
                Loop = loop;
            }
        }

        /// <summary>
        /// The page on screen: the top modal page, else the main page, down to the current page of
        /// a navigation page.
        /// </summary>
        public static Page VisiblePage
        {
            get
            {
                var app = Application.Current;
                var page = app?.MainPage?.Navigation.ModalStack.LastOrDefault() ?? app?.MainPage;
                while (page is IPageContainer<Page> container && container.CurrentPage != null)
                    page = container.CurrentPage;
                return page;
            }
        }

        /// <summary>
        /// Alerts waiting for an answer, oldest first.
        /// </summary>
        public static HostAlert[] PendingAlerts
        {
            get { lock (alerts) return alerts.ToArray(); }
        }

        /// <summary>
        /// The oldest alert waiting for an answer, waiting up to the timeout for one to be shown;
        /// null if none came.
        /// </summary>
        public static HostAlert WaitForAlert(TimeSpan timeout)
        {
            var end = DateTime.UtcNow + timeout;
            lock (alerts)
            {
                while (alerts.Count == 0)
                {
                    var left = end - DateTime.UtcNow;
                    if (left <= TimeSpan.Zero || !Monitor.Wait(alerts, left))
                        return null;
                }
                return alerts[0];
            }
        }

        /// <summary>
        /// The text of the page a web view shows, once loaded.
        /// </summary>
        public static string GetWebContent(WebView webView) => webContents.TryGetValue(webView, out var text) ? text : null;

        public static Uri MapWebUri(Uri uri)
        {
            if (WebRoot == null || !uri.IsAbsoluteUri)
                return uri;

            return new UriBuilder(uri) { Scheme = WebRoot.Scheme, Host = WebRoot.Host, Port = WebRoot.Port }.Uri;
        }

        internal static void OnUriOpened(Uri uri)
        {
            lock (OpenedUris) OpenedUris.Add(uri);
            UriOpened?.Invoke(uri);
        }

        internal static void OnQuit() => Quit?.Invoke();

        internal static void OnPhoneActed(string what) => PhoneActed?.Invoke(what);

        internal static void OnAnswered(HostAlert alert)
        {
            lock (alerts) alerts.Remove(alert);
        }

        private static void OnAlert(Page page, AlertArguments arguments)
        {
            var alert = new HostAlert(page, arguments);
            lock (alerts)
            {
                alerts.Add(alert);
                Monitor.PulseAll(alerts);
            }
        }

        /// <summary>
        /// Runs on the main loop whenever it is idle: every page on a stack is enabled (so it can
        /// show alerts), the visible one appears and the one it replaced disappears, and its web
        /// views load.
        /// </summary>
        private static void ShowPages()
        {
            var app = Application.Current;
            if (app?.MainPage == null)
                return;

            foreach (var page in PagesOf(app.MainPage).Concat(app.MainPage.Navigation.ModalStack.SelectMany(PagesOf)))
            {
                if (!page.IsPlatformEnabled)
                    IsPlatformEnabledProperty.SetValue(page, true);
            }

            var visible = VisiblePage;
            if (visible != visiblePage)
            {
                visiblePage?.SendDisappearing();
                visiblePage = visible;
                visible?.SendAppearing();
            }

            foreach (var webView in Descendants(visible).OfType<WebView>())
            {
                if (webContents.TryGetValue(webView, out _))
                    continue;

                webContents.Add(webView, null);
                webView.PropertyChanged += (sender, e) =>
                {
                    if (e.PropertyName == WebView.SourceProperty.PropertyName)
                        Load(webView);
                };
                Load(webView);
            }
        }

        private static IEnumerable<Page> PagesOf(Page page)
        {
            yield return page;
            if (page is NavigationPage navigationPage)
            {
                foreach (var child in navigationPage.Navigation.NavigationStack)
                    yield return child;
            }
        }

        private static IEnumerable<Element> Descendants(Element element)
        {
            if (element == null)
                yield break;

            foreach (var child in ((IElementController)element).LogicalChildren)
            {
                yield return child;
                foreach (var descendant in Descendants(child))
                    yield return descendant;
            }
        }

        /// <summary>
        /// Fetches the page over HTTP and reports the outcome as the Android web view would.
        /// </summary>
        private static async void Load(WebView webView)
        {
            if (!(webView.Source is UrlWebViewSource source) || string.IsNullOrWhiteSpace(source.Url))
                return;

            var url = source.Url;
            var result = WebNavigationResult.Failure;
            try
            {
                using var response = await Http.GetAsync(MapWebUri(new Uri(url)));
                if (response.IsSuccessStatusCode)
                {
                    webContents.AddOrUpdate(webView, await response.Content.ReadAsStringAsync());
                    result = WebNavigationResult.Success;
                }
            }
            catch (Exception)
            {
                // An unreachable host is reported as a failed navigation, as on the phone.
            }

            ((IWebViewController)webView).SendNavigated(new WebNavigatedEventArgs(WebNavigationEvent.NewPage, source, url, result));
        }
    }

    /// <summary>
    /// An alert a page shows; Answer closes it with the chosen button.
    /// </summary>
    public sealed class HostAlert
    {
        private readonly AlertArguments arguments;

        internal HostAlert(Page page, AlertArguments arguments)
        {
            Page = page;
            this.arguments = arguments;
        }

        public Page Page { get; }
        public string Title => arguments.Title;
        public string Message => arguments.Message;
        /// <summary>
        /// The accept button's text; null when the alert has only a cancel button.
        /// </summary>
        public string Accept => arguments.Accept;
        public string Cancel => arguments.Cancel;

        public void Answer(bool accept)
        {
            HostPlatform.OnAnswered(this);
            arguments.SetResult(accept);
        }
    }

    /// <summary>
    /// A 360 x 640 phone at twice the density.
    /// </summary>
    internal class HostDeviceInfo : DeviceInfo
    {
        public override Size PixelScreenSize => new Size(720, 1280);
        public override Size ScaledScreenSize => new Size(360, 640);
        public override double ScalingFactor => 2;
    }
}
