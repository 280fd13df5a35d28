/*
 * Tests the QR scanner view model and the cached site data against the stub server, using Phone to
 * log in and run Forms work on the host loop. ScannerOnScreen puts a fresh navigation root on the
 * app and pushes a GenericUserScannerPage. That page wraps an EmployeeAccessScannerViewModel whose
 * handled readings are collected into a list, and the helper waits until the page is visible. The
 * site data it matches badges against comes from the storage passed in. It is either the
 * server-backed storage of a SiteScreen or a storage whose factory fails. Each test records every
 * ErrorMessage change, so the error shown and its later clearing can both be checked.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using Obbezo.Components.FacialRecognition.ViewModels;
using Obbezo.Components.QRScanner.Views;
using ServiceDefinitions.Server;
using SolviTro.Components.CameraStream.Controls;
using SolviTro.Core.Extensions;
using SolviTro.Core.Infraestructure;
using Stubs.Host;
using Stubs.Server;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xunit;

namespace Components.Tests
{
    public class ComponentsTests
    {
        /// <summary>
        /// The error text expected when a reading matches no worker.
        /// </summary>
        const string NoData = "No hay datos disponibles";

        /// <summary>
        /// Every handled reading's user dictionary is appended to readings through OnUserReading;
        /// the model is built on the loop thread, as Forms requires.
        /// </summary>
        static (EmployeeAccessScannerViewModel model, List<Dictionary<string, string>> readings) ScannerOnScreen(CachedProperty<SiteDetails> siteDetailsStorage)
        {
            var readings = new List<Dictionary<string, string>>();
            var model = Phone.Run(() =>
            {
                // A new navigation root each time leaves no scanner page from an earlier test on
                // the stack.
                Application.Current.MainPage = new NavigationPage(new ContentPage());
                var scanner = new EmployeeAccessScannerViewModel(Application.Current.MainPage.Navigation, siteDetailsStorage) { OnUserReading = readings.Add };
                Application.Current.MainPage.Navigation.PushAsync(new GenericUserScannerPage(scanner));
                return scanner;
            });
            Phone.WaitFor(() => HostPlatform.VisiblePage as GenericUserScannerPage);
            return (model, readings);
        }

        [Fact]
        public void QRReading_KnownBadgeReachesTheHandlerOnce_UnknownShowsNoDataForItsTime()
        {
            using var server = StubServer.Start();
            Phone.Start(server, "kiosco.qr", "qr1234");
            var site = Phone.Run(() => new SiteScreen());
            // Site data must be loaded before scanning, or there would be nothing to match badges
            // against.
            Phone.WaitUntil(() => site.Data != null);
            var (model, readings) = ScannerOnScreen(site.SiteDetailsStorage);
            // The scanner opens on the camera its model prefers (front, by default).
            Assert.Equal(CameraFacing.Front, Phone.Run(() => ((CameraStreamView)model.ScannerView).CameraFacing));
            var errors = new List<string>();
            // Collects each ErrorMessage value in order: a failed reading is expected to give the
            // message, then null once it is cleared.
            model.PropertyChanged += (s, e) => { if (e.PropertyName == nameof(model.ErrorMessage)) errors.Add(model.ErrorMessage); };

            Phone.Show("Q1001.png");
            // A known badge gives exactly one reading whose suj field holds the worker's name.
            Assert.Equal("Ana López Ruiz", Assert.Single(readings).TryGetValue("suj"));

            // The same badge read again within 4 s of its last reading is the camera seeing it again.
            var camera = Phone.Run(() => (CameraStreamView)model.ScannerView);
            var at = DateTime.UtcNow;
            // Readings are fed straight to the camera with chosen timestamps: at and at + 3.9 s
            // are within 4 s, so only the first counts and the total goes from 1 to 2, not 3.
            Phone.Run(() => camera.OnQRReading(new Reading("Q1002", at))).Wait();
            Phone.Run(() => camera.OnQRReading(new Reading("Q1002", at.AddSeconds(3.9)))).Wait();
            Assert.Equal(2, readings.Count);

            Phone.Show("Q9999.png");
            // The unknown code adds no reading, only the no-data error and its clearing.
            Assert.Equal(2, readings.Count);
            Assert.Equal(new[] { NoData, null }, errors);
        }

        [Fact]
        public void QRReading_WhoseSiteDataFailsToLoad_ShowsTheError_AndTheCameraGoesOn()
        {
            using var server = StubServer.Start();
            Phone.Start(server, "kiosco.qr", "qr1234");
            // A factory that always throws; the exception's message is what the scanner is
            // expected to show.
            var storage = new CachedProperty<SiteDetails>(new CachedPropertyDetails<SiteDetails> { DataFactory = (current, forced) => throw new IOException("Sin espacio") });
            var (model, readings) = ScannerOnScreen(storage);
            var errors = new List<string>();
            model.PropertyChanged += (s, e) => { if (e.PropertyName == nameof(model.ErrorMessage)) errors.Add(model.ErrorMessage); };

            Phone.Show("Q1001.png");
            Assert.Empty(readings);
            Assert.Equal(new[] { "Sin espacio", null }, errors);
            // After the failure the camera is running again, ready for the next badge.
            Assert.False(Phone.Run(() => ((CameraStreamView)model.ScannerView).Paused));
        }

        [Fact]
        public void SeveralMatches_OpenTheWorkerProfileSelector_AndThePickReachesTheHandler()
        {
            using var server = StubServer.Start();
            Phone.Start(server, "kiosco.qr", "qr1234");
            var site = Phone.Run(() => new SiteScreen());
            Phone.WaitUntil(() => site.Data != null);
            var (model, readings) = ScannerOnScreen(site.SiteDetailsStorage);

            Phone.Run(() =>
            {
                model.ToggleManualMode.Execute(null);
                // The formatted entry with dots, a dash and a lower-case letter is expected to
                // match the two users that UsersForId finds for "12345678Z".
                model.ManualEntry = "12.345.678-z";
                model.ValidateManualId.Execute(null);
            });
            var selector = Phone.WaitFor(() => HostPlatform.VisiblePage as WorkerProfileSelector);
            Assert.Equal(2, selector.Profiles.Count);
            // IDs entered while the pick is pending are dropped, the second as the first.
            Phone.Run(() =>
            {
                model.ManualEntry = "Q1001";
                model.ValidateManualId.Execute(null);
                model.ManualEntry = "Q1001";
                model.ValidateManualId.Execute(null);
            });
            // Picking the second profile is what releases the pending reading.
            Phone.Run(() => selector.Selected = selector.Profiles[1]);

            Phone.WaitUntil(() => readings.Count == 1);
            // The single reading is the picked profile's own user data, and neither of the IDs
            // typed while waiting reached the handler.
            Assert.Equal(Phone.Run(() => selector.Profiles[1].UserData), readings[0]);
            Assert.Equal(2, site.Data.UsersForId("12345678Z").Count());
        }

        [Fact]
        public async Task SiteData_IsDownloadedWhenExpired_KeptInPreferences_AndKeptOffline()
        {
            using var server = StubServer.Start();
            Phone.Start(server, "kiosco.qr", "qr1234");
            // Removing the stored copy makes the first screen download the site data.
            Preferences.Remove("SiteData");

            var first = Phone.Run(() => new SiteScreen());
            Phone.WaitUntil(() => first.Data != null);
            Assert.Equal("Obra Calle Mayor 12", first.SiteSelectionCaption);
            // The downloaded details are kept as serialized text under "SiteData".
            Assert.Equal("S1", Preferences.Get("SiteData", default(string)).DeserializeAs<SiteDetails>().SiteId);
            await Phone.Run(() => first.SiteDetailsStorage.GetValueAsync());
            // Asking again while the data is fresh does not download a second time.
            Assert.Equal(1, first.Downloads);

            // A restart starts from the stored copy, which counts as expired.
            var (caption, downloads) = Phone.Run(() => { var again = new SiteScreen(); return (again.SiteSelectionCaption, again.Downloads); });
            Assert.Equal("Obra Calle Mayor 12", caption);
            Assert.Equal(1, downloads);

            Phone.Run(() => first.GoOffline());
            // Offline, the storage hands back the same details it holds, with no new download.
            Assert.Same(first.Data, await Phone.Run(() => first.SiteDetailsStorage.GetValueAsync()));
            Assert.Equal(1, first.Downloads);
        }

        /// <summary>
        /// A reading fed directly to the camera, bypassing QR decoding of a picture.
        /// </summary>
        record Reading(string DisplayText, DateTime Timestamp) : IQRReading;
    }
}
