// Stand-in for the phone: plays the operating system that starts the activity marked as main
// launcher on a main thread, and the screen and touch: it shows the visible page as text
// (interactive elements numbered) and turns typed commands into taps, typing and key presses.
using System;
using System.Collections.Generic;
using System.Diagnostics;
using Activity = Android.App.Activity;
using Switch = Xamarin.Forms.Switch;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text;
using System.Threading;
using Android.App;
using Android.OS;
using Xamarin.Forms;
using Xamarin.Forms.Internals;
using Platform = Xamarin.Forms.Platform.Android.Platform;

namespace Phone
{
    public sealed partial class Phone : IDisposable, IObserver<DiagnosticListener>, IObserver<KeyValuePair<string, object>>
    {
        readonly Looper looper;
        readonly TextWriter log;
        readonly List<string> events = new List<string>();
        readonly List<(string Kind, Action<string> Act)> controls = new List<(string, Action<string>)>();
        readonly IDisposable listening;
        int requests;

        public bool Closed { get; private set; }

        /// <summary>Starts the app as a phone would: a fresh process, with its preferences in DATA.</summary>
        public Phone(string dataDirectory, string serverUrl = null, TextWriter log = null)
        {
            this.log = log;
            Directory.CreateDirectory(dataDirectory);
            Plugin.Settings.CrossSettings.FilePath = Path.Combine(dataDirectory, "preferences.json");
            FormsToolkit.MessagingService.Reset();
            if (serverUrl != null)
                DravoDor.Helper.Settings.ServerUrl = serverUrl.TrimEnd('/');
            listening = DiagnosticListener.AllListeners.Subscribe(this);
            Android.Content.Context.ActivityStarted += Show;
            looper = Looper.PrepareMainLooper();
            looper.UnhandledException += e => Show("! " + e.GetType().Name + ": " + e.Message);
            var main = Assembly.Load("DravoDor.Droid").GetTypes()
                .First(t => t.GetCustomAttribute<ActivityAttribute>()?.MainLauncher == true);
            looper.Send(_ =>
            {
                var activity = (Activity)Activator.CreateInstance(main);
                activity.PerformCreate(null);
                activity.PerformStart();
                activity.PerformResume();
            }, null);
            Screen(false);
            Settle();
        }

        void Show(string line)
        {
            lock (events)
                events.Add(line);
        }

        /// <summary>Runs one command and returns the screen after the app has settled.</summary>
        public string Run(string command)
        {
            var parts = command.Trim().Split(' ', 3);
            var verb = parts[0];
            int.TryParse(parts.Length > 1 ? parts[1] : "", out var n);
            var rest = command.Trim().Split(' ', 2).ElementAtOrDefault(1) ?? "";
            string error = null;
            looper.Send(_ =>
            {
                switch (verb)
                {
                    case "tap":
                    case "type":
                        if (n < 1 || n > controls.Count)
                            error = "no element " + n;
                        else if (verb == "type" && controls[n - 1].Kind != "entry")
                            error = "element " + n + " takes no text";
                        else
                            controls[n - 1].Act(verb == "type" ? (parts.Length > 2 ? parts[2] : "") : null);
                        break;
                    case "answer":
                        var dialog = Platform.Current.Dialogs.LastOrDefault();
                        var button = dialog?.Buttons.FirstOrDefault(b => string.Equals(b.Trim(), rest, StringComparison.OrdinalIgnoreCase));
                        if (button == null)
                            error = "no dialog button " + rest;
                        else
                            dialog.Answer(button);
                        break;
                    case "back":
                        Back();
                        break;
                    case "go":
                        var browser = controls.FindIndex(c => c.Kind == "web");
                        if (browser < 0)
                            error = "no web view on screen";
                        else
                            controls[browser].Act(rest);
                        break;
                    case "scan":
                        var scanner = Platform.Current.Shown.LastOrDefault()?.Descendants().OfType<ZXing.Net.Mobile.Forms.ZXingScannerView>().FirstOrDefault(v => v.IsVisible);
                        if (scanner == null || !scanner.RaiseScanResult(new ZXing.Result(rest, null, null, ZXing.BarcodeFormat.QR_CODE)))
                            error = "no camera is scanning";
                        break;
                    case "photo":
                        if (!Plugin.Media.CrossMedia.IsWaiting)
                            error = "no camera or gallery is open";
                        else if (!File.Exists(rest))
                            error = "no file " + rest;
                        else
                            Plugin.Media.CrossMedia.Deliver(rest);
                        break;
                    case "gps": error = Gps(rest); break;
                    case "wait":
                        break;
                    default:
                        error = "unknown command " + verb;
                        break;
                }
            }, null);
            // The platform makes the renderers of what came on screen before the app settles.
            Screen(false);
            if (verb == "wait")
                Wait(double.TryParse(rest, System.Globalization.NumberStyles.Float, System.Globalization.CultureInfo.InvariantCulture, out var s) ? s : 1);
            Settle();
            return (error != null ? "? " + error + "\n" : "") + Screen();
        }

        void Back()
        {
            var dialog = Platform.Current.Dialogs.LastOrDefault();
            if (dialog != null)
                dialog.Answer(dialog.Buttons.Last());
            else if (Plugin.Media.CrossMedia.IsWaiting)
                Plugin.Media.CrossMedia.Cancel();
            else if (!Platform.Current.SendBackButtonPressed())
            {
                // Only Closed is set when nothing handles the back press; the activity is not
                // paused, stopped or destroyed, as Android does when back finishes it.
                Closed = true;
                Show("the app closed");
            }
        }

        /// <summary>Waits the given seconds, printing the screen to the log whenever it changes.</summary>
        void Wait(double seconds)
        {
            var end = DateTime.UtcNow.AddSeconds(seconds);
            var last = Screen(false);
            while (DateTime.UtcNow < end)
            {
                Thread.Sleep(100);
                var now = Screen(false);
                if (now != last && log != null)
                    log.WriteLine(now);
                last = now;
            }
        }

        /// <summary>Waits until the main thread is idle and no HTTP request is under way.</summary>
        public void Settle(int quietMilliseconds = 600, int maxMilliseconds = 15000)
        {
            var watch = Stopwatch.StartNew();
            var quiet = Stopwatch.StartNew();
            while (watch.ElapsedMilliseconds < maxMilliseconds && quiet.ElapsedMilliseconds < quietMilliseconds)
            {
                Thread.Sleep(20);
                if (!looper.IsIdle || Volatile.Read(ref requests) > 0)
                    quiet.Restart();
            }
        }

        /// <summary>The screen as text: what stand-ins opened, the page, its elements, open dialogs.</summary>
        public string Screen(bool takeEvents = true)
        {
            var text = new StringBuilder();
            if (takeEvents)
                lock (events)
                {
                    foreach (var e in events)
                        text.AppendLine(e);
                    events.Clear();
                }
            text.Append(looper.Invoke(Render));
            return text.ToString().TrimEnd();
        }

        string Render()
        {
            controls.Clear();
            var text = new StringBuilder();
            var shown = Platform.Current?.Shown ?? new List<Page>();
            var md = shown.OfType<MasterDetailPage>().LastOrDefault();
            var page = md != null && md.IsPresented ? md.Master : shown.LastOrDefault(p => !(p is IPageContainer<Page>) && !(p is MasterDetailPage));
            if (page == null)
                return "(no page)";
            text.AppendLine("== " + (page.Title ?? "") + " ==");
            foreach (var item in NavigationPage.GetHasNavigationBar(page) ? page.ToolbarItems : new List<ToolbarItem>())
                text.AppendLine(Number("toolbar", _ => ((IMenuItemController)item).Activate()) + " " + (item.Text ?? (item.IconImageSource as FileImageSource)?.File));
            Walk(page, text, 0);
            if (Plugin.Media.CrossMedia.IsWaiting)
                text.AppendLine("camera: waiting for a photo (photo PATH, or back)");
            foreach (var dialog in Platform.Current.Dialogs)
            {
                text.AppendLine("-- " + dialog.Title + " --");
                if (!string.IsNullOrEmpty(dialog.Message))
                    text.AppendLine(dialog.Message);
                text.AppendLine(string.Join(" ", dialog.Buttons.Select(b => "<" + b + ">")));
            }
            return text.ToString();
        }

        string Number(string kind, Action<string> act)
        {
            controls.Add((kind, act));
            return "[" + controls.Count + "]";
        }

        static string Indent(int depth) => new string(' ', 2 * Math.Min(depth, 6));

        void Walk(Element element, StringBuilder text, int depth)
        {
            if (element is VisualElement visual && !visual.IsVisible)
                return;
            var pad = Indent(depth);
            var tap = element is View view && !(element is Button) ? TapOf(view) : null;
            if (tap != null)
            {
                var label = string.Join(" | ", Texts(element));
                if (label.Length == 0)
                    label = ImageOf(element) ?? "(tappable)";
                text.AppendLine(pad + Number("tap", _ => tap()) + " " + label);
                return;
            }
            switch (element)
            {
                case Label l:
                    var t = RenderedText(l) ?? LabelText(l);
                    if (!string.IsNullOrWhiteSpace(t))
                        text.AppendLine(pad + t.Trim());
                    return;
                case Button b:
                    // A tap on a button calls its click handling directly; no touch passes through
                    // the native views as on a phone.
                    text.AppendLine(pad + (b.IsEnabled ? Number("tap", _ => ((IButtonController)b).SendClicked()) : "[-]") + " <" + (b.Text ?? (b.ImageSource as FileImageSource)?.File) + ">");
                    return;
                case Entry en:
                    text.AppendLine(pad + Number("entry", s => Type(en, Entry.TextProperty, s)) + " entry '" + en.Placeholder + "': " + (en.IsPassword ? new string('*', (en.Text ?? "").Length) : en.Text));
                    return;
                case Editor ed:
                    text.AppendLine(pad + Number("entry", s => Type(ed, Editor.TextProperty, s)) + " editor '" + ed.Placeholder + "': " + ed.Text);
                    return;
                case Switch sw:
                    text.AppendLine(pad + Number("tap", _ => ((IElementController)sw).SetValueFromRenderer(Switch.IsToggledProperty, !sw.IsToggled)) + " switch " + (sw.IsToggled ? "on" : "off"));
                    return;
                case CheckBox cb:
                    text.AppendLine(pad + Number("tap", _ => ((IElementController)cb).SetValueFromRenderer(CheckBox.IsCheckedProperty, !cb.IsChecked)) + " checkbox " + (cb.IsChecked ? "[x]" : "[ ]"));
                    return;
                case ZXing.Net.Mobile.Forms.ZXingScannerView scanner:
                    text.AppendLine(pad + "camera: " + (scanner.IsScanning && scanner.IsAnalyzing ? "scanning (scan TEXT)" : "off"));
                    return;
                case ActivityIndicator ai:
                    if (ai.IsRunning)
                        text.AppendLine(pad + "(busy)");
                    return;
                case ListView list:
                    Rows(list, text, pad);
                    return;
                case WebView web:
                    var page = (Renderer(web) as Xamarin.Forms.Platform.Android.WebViewRenderer)?.Control;
                    text.AppendLine(pad + Number("web", url => { if (url == null) Touch(web); else page.LoadUrl(url); }) + " web: " + page?.Url);
                    foreach (var line in (page?.Text ?? "").Split('\n'))
                        text.AppendLine(pad + "  " + line);
                    return;
                case Xamarin.Forms.Maps.Map map:
                    if (Markers(map, text, pad))
                        return;
                    text.AppendLine(pad + "map: " + map.Pins.Count + " pins");
                    foreach (var pin in map.Pins)
                        text.AppendLine(pad + "  pin: " + pin.Label);
                    return;
                case CarouselView.FormsPlugin.Abstractions.CarouselViewControl carousel:
                    var items = (carousel.ItemsSource ?? new object[0]).Cast<object>().ToList();
                    for (int i = 0; i < items.Count; i++)
                    {
                        var slide = carousel.ItemTemplate?.CreateContent() as View;
                        if (slide == null)
                            continue;
                        slide.BindingContext = items[i];
                        text.AppendLine(pad + "slide " + (i + 1) + "/" + items.Count + ": " + string.Join(" | ", Texts(slide)));
                    }
                    return;
            }
            foreach (var child in ((IElementController)element).LogicalChildren)
                Walk(child, text, depth + 1);
        }

        /// <summary>Typing into an entry; a tap (no text) only focuses it.</summary>
        static void Type(VisualElement input, BindableProperty property, string value)
        {
            // The whole value is set at once and Completed is sent after it, where a phone
            // keyboard changes the text key by key and an entry completes only on the keyboard's
            // done key.
            input.Focus();
            if (value == null)
                return;
            ((IElementController)input).SetValueFromRenderer(property, value);
            (input as IEntryController)?.SendCompleted();
            input.Unfocus();
        }

        void Rows(ListView list, StringBuilder text, string pad)
        {
            var cells = ((ITemplatedItemsView<Cell>)list).TemplatedItems;
            if (list.IsGroupingEnabled)
            {
                for (int g = 0; g < cells.Count; g++)
                {
                    var group = cells.GetGroup(g);
                    for (int i = 0; i < group.Count; i++)
                    {
                        int gi = g, ii = i;
                        var cell = group[i];
                        text.AppendLine(pad + Number("tap", _ => list.NotifyRowTapped(gi, ii, cell)) + " row: " + CellText(cell));
                    }
                }
                return;
            }
            for (int i = 0; i < cells.Count; i++)
            {
                int index = i;
                var cell = cells[i];
                // A row whose views take their own taps (tiles) shows them, not a row to tap.
                if (cell is ViewCell vc && vc.View != null && vc.View.Descendants().OfType<View>().Any(v => TapOf(v) != null))
                {
                    text.AppendLine(pad + "row:");
                    Walk(vc.View, text, pad.Length / 2 + 1);
                }
                else
                    text.AppendLine(pad + Number("tap", _ => list.NotifyRowTapped(index, cell)) + " row: " + CellText(cell));
            }
        }

        string CellText(Cell cell)
        {
            switch (cell)
            {
                case TextCell tc:
                    return tc.Text + (string.IsNullOrEmpty(tc.Detail) ? "" : " | " + tc.Detail);
                case ViewCell vc:
                    var texts = Texts(vc.View).ToList();
                    return texts.Count > 0 ? string.Join(" | ", texts) : ImageOf(vc.View);
            }
            return "";
        }

        static Action TapOf(View view)
        {
            var command = XamEffects.Commands.GetTap(view);
            if (command != null)
            {
                var parameter = XamEffects.Commands.GetTapParameter(view);
                return () => { if (command.CanExecute(parameter)) command.Execute(parameter); };
            }
            var gesture = view.GestureRecognizers.OfType<TapGestureRecognizer>().FirstOrDefault();
            if (gesture != null)
                return () => gesture.SendTapped(view);
            return null;
        }

        static string LabelText(Label label) =>
            label.FormattedText != null ? string.Concat(label.FormattedText.Spans.Select(s => s.Text)) : label.Text;

        /// <summary>The visible label and button texts inside an element, in order.</summary>
        static IEnumerable<string> Texts(Element element)
        {
            if (element is VisualElement v && !v.IsVisible)
                yield break;
            if (element is Label l && !string.IsNullOrWhiteSpace(LabelText(l)))
                yield return LabelText(l).Trim();
            if (element is Button b && !string.IsNullOrWhiteSpace(b.Text))
                yield return b.Text.Trim();
            foreach (var child in ((IElementController)element).LogicalChildren)
                foreach (var t in Texts(child))
                    yield return t;
        }

        static string ImageOf(Element element)
        {
            if (element is VisualElement v && !v.IsVisible)
                return null;
            var source = (element as Image)?.Source ?? (element as FFImageLoading.Forms.CachedImage)?.Source ?? (element as Button)?.ImageSource;
            if (source is FileImageSource file)
                return file.File;
            if (source is UriImageSource uri)
                return uri.Uri?.ToString();
            return ((IElementController)element).LogicalChildren.Select(ImageOf).FirstOrDefault(s => s != null);
        }

        // HTTP requests under way, counted from the runtime's HttpClient diagnostics.
        public void OnNext(DiagnosticListener listener)
        {
            if (listener.Name == "HttpHandlerDiagnosticListener")
                listener.Subscribe(this, (name, a, b) => true);
        }

        public void OnNext(KeyValuePair<string, object> e)
        {
            if (e.Key == "System.Net.Http.HttpRequestOut.Start")
                Interlocked.Increment(ref requests);
            else if (e.Key == "System.Net.Http.HttpRequestOut.Stop")
                Interlocked.Decrement(ref requests);
        }

        public void OnCompleted() { }
        public void OnError(Exception error) { }

        public void Dispose()
        {
            Android.Content.Context.ActivityStarted -= Show;
            listening.Dispose();
            looper.Quit();
        }
    }
}
