using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;
using CyneRex.Security.Identity;
using CyneRex.Server;
using Obbezo.Views;
using SolviTro.Core.Infraestructure.PicoIoC;
using Stubs.Host;
using Stubs.Server;
using SolviTro.Components.CameraStream.Controls;
using Xamarin.Forms;
using Xunit;
using Xunit.Abstractions;
using Xunit.Sdk;
using ZXing;
using ZXing.QrCode;
using LoginText = Obbezo.Views.Resources.Login;

// Forms, the app's services and the session are process-wide: the tests run one at a time, in the
// order they are written, so the first start comes first.
[assembly: CollectionBehavior(DisableTestParallelization = true)]
[assembly: TestCaseOrderer("MiriNex.Tests.InWrittenOrder", "App.Tests")]

namespace MiriNex.Tests
{
    public class InWrittenOrder : ITestCaseOrderer
    {
        public IEnumerable<T> OrderTestCases<T>(IEnumerable<T> testCases) where T : ITestCase
            => testCases.OrderBy(t => ((IReflectionMethodInfo)t.TestMethod.Method).MethodInfo.MetadataToken);
    }

    /// <summary>
    /// The host phone, set up once per run on a fresh data folder as the app's start does; each test
    /// starts the app on it and works it through its text screen.
    /// </summary>
    static class Kiosk
    {
        static Page appeared;

        static Kiosk()
        {
            Environment.SetEnvironmentVariable("MIRINEX_DATA", Path.Combine(Path.GetTempPath(), "mirinex-app-tests-" + Guid.NewGuid().ToString("N")));
            HostPlatform.Init();
            Run(() => DependencyProvider.Initialize(new AppDependencyConfigurator()));
        }

        /// <summary>
        /// A new start of the app, pointed at the server as its debug settings would.
        /// </summary>
        public static App Start(StubServer server)
        {
            ServerConfiguration.Current.OverrideServiceUri = server.ServiceUri;
            ServerConfiguration.Current.OverrideWebSocketUri = server.WebSocketUri;
            HostPlatform.WebRoot = new Uri(server.Url);
            return Run(() =>
            {
                var app = new App();
                app.PageAppearing += (sender, page) => appeared = page;
                app.SendStart();
                return app;
            });
        }

        /// <summary>
        /// Starts the app and logs the user in, closing an earlier session and accepting the terms
        /// if they are still pending.
        /// </summary>
        public static void LogIn(StubServer server, string user, string password)
        {
            IdentityService.Logout().Wait();
            Start(server);
            if (WaitFor(() => HostPlatform.VisiblePage as LicenseAgreement ?? (Page)(HostPlatform.VisiblePage as Login)) is LicenseAgreement licence)
            {
                WaitUntil(() => licence.IsLoaded);
                Act("check", "[ ]");
                Act("tap", Obbezo.Views.Resources.LicenseAgreement.cmdAccept);
                On<Login>();
            }
            Act("type", LoginText.captionUsername, user);
            Act("type", LoginText.captionPassword, password);
            Act("tap", LoginText.cmdLogin);
        }

        /// <summary>
        /// Runs a text screen command on the first item labelled so (an entry by its placeholder; a
        /// tap area also by the text it holds), once one is on screen.
        /// </summary>
        public static void Act(string verb, string label, string text = null)
        {
            var screen = WaitFor(() => TextScreen.Read() is var s && s.Labels.Exists(Is(label)) ? s : null);
            Assert.Null(TextScreen.Execute($"{verb} {screen.Labels.FindIndex(Is(label)) + 1} {text}", screen));
        }

        static Predicate<string> Is(string label) => l => l == label || l.StartsWith(label + ": ") || l.EndsWith(" " + label);

        public static void Tap(string label) => Act("tap", label);

        public static void Show(string text) => ShowFile(Picture(text));

        /// <summary>
        /// Holds the picture up once a camera on screen runs: one handling a reading is paused and
        /// would not see it.
        /// </summary>
        public static void ShowFile(string path)
        {
            WaitFor(() => Shown(HostPlatform.VisiblePage).OfType<CameraStreamView>().FirstOrDefault(camera => !camera.Paused));
            Assert.Null(TextScreen.Execute("show " + path, TextScreen.Read()));
        }

        /// <summary>
        /// A picture of the QR code for text (a BMP, which the camera reads as it reads a PNG); any
        /// text makes a distinct photo too, the same text the same bytes.
        /// </summary>
        public static string Picture(string text)
        {
            var matrix = new QRCodeWriter().encode(text, BarcodeFormat.QR_CODE, 120, 120);
            return Bitmap(matrix.Width, matrix.Height, (x, y) => matrix[x, y] ? 0 : 255);
        }

        /// <summary>
        /// A grey photo of noise, size by size pixels, which no JPEG makes small.
        /// </summary>
        public static string Noise(int size)
        {
            var random = new Random(size);
            return Bitmap(size, size, (x, y) => random.Next(256));
        }

        static string Bitmap(int width, int height, Func<int, int, int> shade)
        {
            var stride = (width * 3 + 3) & ~3;
            var path = Path.Combine(Environment.GetEnvironmentVariable("MIRINEX_DATA"), Guid.NewGuid().ToString("N") + ".bmp");
            using (var file = new BinaryWriter(File.Create(path)))
            {
                file.Write((ushort)0x4D42); file.Write(54 + stride * height); file.Write(0); file.Write(54);
                file.Write(40); file.Write(width); file.Write(height); file.Write((ushort)1); file.Write((ushort)24);
                file.Write(0); file.Write(stride * height); file.Write(0); file.Write(0); file.Write(0); file.Write(0);
                for (var y = height - 1; y >= 0; y--)
                {
                    var row = new byte[stride];
                    for (var x = 0; x < width; x++)
                        row[3 * x] = row[3 * x + 1] = row[3 * x + 2] = (byte)shade(x, y);
                    file.Write(row);
                }
            }
            return path;
        }

        public static string Screen() => TextScreen.Read().Text;

        public static T Run<T>(Func<T> func) => HostPlatform.Loop.Invoke(func);

        public static void Run(Action action) => HostPlatform.Loop.Invoke(action);

        public static T WaitFor<T>(Func<T> value) where T : class
        {
            for (var i = 0; i < 1500; i++)
            {
                if (Run(value) is T found)
                    return found;
                Thread.Sleep(20);
            }
            throw new TimeoutException("The app did not get there:" + Environment.NewLine + Screen());
        }

        public static void WaitUntil(Func<bool> condition) => WaitFor(() => condition() ? "" : null);

        /// <summary>
        /// The first T on the visible page, once there is one and the page has appeared: what its
        /// appearing queued on the main loop then runs before the test's next step.
        /// </summary>
        public static T On<T>() where T : Element => WaitFor(() => HostPlatform.VisiblePage == appeared ? Shown(appeared).OfType<T>().FirstOrDefault() : null);

        static IEnumerable<Element> Shown(Element element) => element == null || element is VisualElement visual && !visual.IsVisible
            ? Enumerable.Empty<Element>()
            : new[] { element }.Concat(((IElementController)element).LogicalChildren.SelectMany(Shown));

        public static HostAlert Alert() => HostPlatform.WaitForAlert(TimeSpan.FromSeconds(30)) ?? throw new TimeoutException("No alert was shown.");

        /// <summary>
        /// What the server logs from now on (each call's method and outcome).
        /// </summary>
        public static Func<string> Log(StubServer server)
        {
            var text = new StringWriter();
            server.Log = TextWriter.Synchronized(text);
            return () => { lock (server.Log) return text.ToString(); };
        }
    }
}
