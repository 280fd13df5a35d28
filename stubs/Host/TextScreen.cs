// Stands in for the phone's screen and touch: the page HostPlatform shows is written as text
// (labels, entries, buttons, images, web pages, the camera, alerts; each thing that can be tapped,
// typed into or ticked numbered) and commands act on it: tap N, type N TEXT, check N, yes/no/ok,
// back, sleep, resume, show FILE, quit.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading;
using SolviTro.Components.CameraStream.Controls;
using Xamarin.Forms;

namespace Stubs.Host
{
    /// <summary>
    /// The page on screen as text; item N (1-based) is Items[N - 1], described by Labels[N - 1].
    /// </summary>
    public sealed class Screen
    {
        public string Text { get; internal set; }
        public List<Element> Items { get; } = new List<Element>();
        public List<string> Labels { get; } = new List<string>();
    }

    public static class TextScreen
    {
        private const string Help = "Commands: tap N, type N TEXT, check N, yes, no, ok, back, sleep, resume, show FILE, quit; an empty line shows the screen again.";
        private static readonly object printing = new object();
        private static Screen shown;

        /// <summary>
        /// Reads the visible page and the alerts waiting for an answer.
        /// </summary>
        public static Screen Read()
        {
            while (true)
            {
                try
                {
                    return HostPlatform.Loop.Invoke(ReadPage);
                }
                catch (InvalidOperationException)
                {
                    // A flow of the app changed the page from another thread while it was read.
                }
            }
        }

        private static Screen ReadPage()
        {
            var page = HostPlatform.VisiblePage;
            var lines = new List<string>();
            var screen = new Screen();
            if (page != null)
            {
                lines.Add($"== {(string.IsNullOrWhiteSpace(page.Title) ? page.GetType().Name : page.Title)} ==");
                Walk(page, lines, screen);
            }
            foreach (var alert in HostPlatform.PendingAlerts)
            {
                var answers = alert.Accept != null ? $"yes: {alert.Accept} / no: {alert.Cancel}" : $"ok: {alert.Cancel}";
                lines.Add($"ALERT {alert.Title}: {alert.Message}  ({answers})");
            }
            screen.Text = string.Join(Environment.NewLine, lines);
            return screen;
        }

        /// <summary>
        /// Runs one command against the screen it was read from; returns what to tell the user, if
        /// anything.
        /// </summary>
        public static string Execute(string command, Screen screen)
        {
            var parts = command.Trim().Split(' ', 3, StringSplitOptions.RemoveEmptyEntries);
            var verb = parts.Length > 0 ? parts[0].ToLowerInvariant() : "";
            var item = parts.Length > 1 && int.TryParse(parts[1], out var number) && number >= 1 && number <= screen.Items.Count ? screen.Items[number - 1] : null;
            switch (verb)
            {
                case "tap" when item != null:
                    return HostPlatform.Loop.Invoke(() => Tap(item));
                case "type" when item is InputView input:
                    HostPlatform.Loop.Invoke(() => input.Text = parts.Length > 2 ? parts[2] : "");
                    return null;
                case "check" when item is CheckBox box:
                    return HostPlatform.Loop.Invoke(() => Tap(box));
                case "yes":
                case "no":
                case "ok":
                    var alert = HostPlatform.PendingAlerts.FirstOrDefault();
                    if (alert == null)
                        return "No alert is shown.";
                    alert.Answer(verb == "yes" || (verb == "ok" && alert.Accept != null));
                    return null;
                case "back":
                    return HostPlatform.Loop.Invoke(Back);
                case "sleep":
                    HostPlatform.Loop.Invoke(() => Application.Current.SendSleep());
                    return "(the app sleeps; resume wakes it)";
                case "resume":
                    HostPlatform.Loop.Invoke(() => Application.Current.SendResume());
                    return null;
                case "show" when parts.Length > 1:
                    try
                    {
                        HostCamera.Show(command.Trim().Substring(4).Trim());
                        return null;
                    }
                    catch (Exception e)
                    {
                        return "Cannot show that picture: " + e.Message;
                    }
                default:
                    return Help;
            }
        }

        /// <summary>
        /// The text UI: prints the screen whenever it settles and runs the commands read from input
        /// until quit or its end.
        /// </summary>
        public static void Run(TextReader input, TextWriter output)
        {
            HostPlatform.UriOpened += uri => output.WriteLine($"(the phone opens {uri} in its browser)");
            HostAppStore.UpdateRequested += version => output.WriteLine($"(the store updates the app to {version})");
            HostPlatform.PhoneActed += what => output.WriteLine($"(the phone {what})");
            var busy = 1;
            new Thread(() =>
            {
                while (true)
                {
                    Thread.Sleep(250);
                    if (Volatile.Read(ref busy) == 0 && Read().Text != shown.Text)
                        Print(output, Settle(), false);
                }
            }) { IsBackground = true }.Start();

            output.WriteLine(Help);
            Print(output, Settle(), true);
            Interlocked.Exchange(ref busy, 0);
            string line;
            while ((line = input.ReadLine()) != null && line.Trim().ToLowerInvariant() != "quit")
            {
                Interlocked.Exchange(ref busy, 1);
                if (line.Trim().Length > 0 && Execute(line, shown) is string message)
                    output.WriteLine(message);
                Print(output, Settle(), true);
                Interlocked.Exchange(ref busy, 0);
            }
        }

        /// <summary>
        /// The screen once it has stayed the same for most of a second (at most 15 seconds).
        /// </summary>
        public static Screen Settle()
        {
            var screen = Read();
            var stableSince = DateTime.UtcNow;
            var end = stableSince.AddSeconds(15);
            while (DateTime.UtcNow < end && DateTime.UtcNow - stableSince < TimeSpan.FromMilliseconds(700))
            {
                Thread.Sleep(100);
                var next = Read();
                if (next.Text != screen.Text)
                    stableSince = DateTime.UtcNow;
                screen = next;
            }
            return screen;
        }

        /// <summary>
        /// Numbers in commands refer to the screen printed last.
        /// </summary>
        private static void Print(TextWriter output, Screen screen, bool always)
        {
            lock (printing)
            {
                if (always || screen.Text != shown.Text)
                {
                    output.WriteLine();
                    output.WriteLine(screen.Text);
                    output.Flush();
                    shown = screen;
                }
            }
        }

        private static void Walk(Element element, List<string> lines, Screen screen)
        {
            if (element is VisualElement visual && !visual.IsVisible)
                return;

            switch (element)
            {
                case View view when view.GestureRecognizers.OfType<TapGestureRecognizer>().Any():
                    var inside = new List<string>();
                    foreach (var child in ((IElementController)view).LogicalChildren.ToList())
                        Walk(child, inside, new Screen());
                    Add(lines, screen, view, view is Label tappable ? LabelText(tappable) : inside.Count > 0 ? string.Join(" ", inside) : "(tap area)");
                    return;
                case Button button:
                    Add(lines, screen, button, button.Text + (button.IsEnabled ? "" : " (disabled)"));
                    return;
                case InputView input:
                    var placeholder = (input as Entry)?.Placeholder ?? (input as Editor)?.Placeholder;
                    var text = (input as Entry)?.IsPassword == true ? new string('*', input.Text?.Length ?? 0) : input.Text;
                    Add(lines, screen, input, $"{placeholder}: \"{text}\"" + (input.IsEnabled ? "" : " (disabled)"));
                    return;
                case CheckBox box:
                    Add(lines, screen, box, (box.IsChecked ? "[x]" : "[ ]") + (box.IsEnabled ? "" : " (disabled)"));
                    return;
                case Label label:
                    var spans = label.FormattedText?.Spans.Where(s => s.GestureRecognizers.OfType<TapGestureRecognizer>().Any()).ToList();
                    var content = label.FormattedText == null ? label.Text
                        : string.Concat(label.FormattedText.Spans.Select(s => spans.Contains(s) ? $"[{Number(screen, s, s.Text)}] {s.Text}" : s.Text));
                    if (!string.IsNullOrWhiteSpace(content))
                        lines.Add(content);
                    return;
                case Image image when image.Source != null:
                    lines.Add(ImageText(image.Source));
                    return;
                case WebView webView:
                    var page = HostPlatform.GetWebContent(webView);
                    lines.Add(page == null ? "[web page: loading]" : "[web page] " + WebUtility.HtmlDecode(Regex.Replace(Regex.Replace(page, "<head.*?</head>|<!--.*?-->|<[^>]*>", " ", RegexOptions.Singleline), @"\s+", " ")).Trim());
                    return;
                case CameraStreamView _:
                    lines.Add("[camera: show FILE holds a picture up to it]");
                    return;
                case ActivityIndicator indicator when indicator.IsRunning:
                    lines.Add("(working...)");
                    return;
            }

            foreach (var child in ((IElementController)element).LogicalChildren.ToList())
                Walk(child, lines, screen);
        }

        private static void Add(List<string> lines, Screen screen, Element item, string label) => lines.Add($"[{Number(screen, item, label)}] {label}");

        private static int Number(Screen screen, Element item, string label)
        {
            screen.Items.Add(item);
            screen.Labels.Add(label);
            return screen.Items.Count;
        }

        private static string LabelText(Label label) => label.FormattedText == null ? label.Text : string.Concat(label.FormattedText.Spans.Select(s => s.Text));

        private static string ImageText(ImageSource source) => source switch
        {
            FileImageSource file => $"[image {file.File}]",
            UriImageSource uri => $"[image {uri.Uri}]",
            _ => "[picture]"
        };

        private static string Tap(Element item)
        {
            switch (item)
            {
                case Button button:
                    // A disabled Xamarin.Forms Button on a device ignores the touch without any
                    // feedback; here the tap is refused with a message instead, and a disabled
                    // CheckBox below is handled the same way.
                    if (!button.IsEnabled)
                        return "That button is disabled.";
                    ((IButtonController)button).SendClicked();
                    return null;
                case CheckBox box:
                    if (!box.IsEnabled)
                        return "That box is disabled.";
                    box.IsChecked = !box.IsChecked;
                    return null;
                case Span span:
                    foreach (var tap in span.GestureRecognizers.OfType<TapGestureRecognizer>().ToList())
                        tap.SendTapped(span.Parent?.Parent as View);
                    return null;
                case View view:
                    foreach (var tap in view.GestureRecognizers.OfType<TapGestureRecognizer>().ToList())
                        tap.SendTapped(view);
                    return null;
                default:
                    return "That cannot be tapped; type into it instead.";
            }
        }

        /// <summary>
        /// The phone's back key: the top modal page or the navigation stack handles it, else the
        /// app would close.
        /// </summary>
        private static string Back()
        {
            var main = Application.Current?.MainPage;
            var modal = main?.Navigation.ModalStack.LastOrDefault();
            if (modal != null)
            {
                if (!modal.SendBackButtonPressed())
                    main.Navigation.PopModalAsync();
                return null;
            }
            return main?.SendBackButtonPressed() == true ? null : "(nothing to go back to: on the phone the app would close)";
        }
    }
}
