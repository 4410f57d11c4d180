// Stand-in for Xamarin.Forms.Platform.Android: Forms.Init and FormsAppCompatActivity doing the
// Xamarin.Forms platform's part headless (platform services on the looper's main thread, timers,
// the modal stack, Appearing/Disappearing, alerts and action sheets kept until answered, and the
// registrar scan for [assembly: ExportRenderer] and [assembly: Dependency]). Nothing is drawn: the
// phone stand-in reads the pages' elements and shows them as text.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net.Http;
using System.Reflection;
using System.Security.Cryptography;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using Android.OS;
using Xamarin.Forms.Internals;
using Xamarin.Forms.Platform.Android;

namespace Xamarin.Forms
{
    [AttributeUsage(AttributeTargets.Assembly, AllowMultiple = true)]
    public sealed class ExportRendererAttribute : HandlerAttribute
    {
        public ExportRendererAttribute(Type handler, Type target) : base(handler, target)
        {
        }
    }

    public static class Forms
    {
        public static bool IsInitialized { get; private set; }

        public static void Init(global::Android.Content.Context activity, Bundle bundle)
        {
            var looper = Looper.MainLooper;
            Device.PlatformServices = new PlatformServices(looper);
            Device.Info = new PhoneDeviceInfo();
            Device.SetIdiom(TargetIdiom.Phone);
            DependencyService.Register<ISystemResourcesProvider, SystemResourcesProvider>();
            DependencyService.Register<IDeserializer, MemoryDeserializer>();
            // Only ExportRenderer attributes are scanned here; the real Forms.Init also registers
            // cells, image source handlers and fonts exported by attribute.
            Registrar.RegisterAll(new[] { typeof(ExportRendererAttribute) });
            IsInitialized = true;
        }
    }
}

namespace Xamarin.Forms.Platform.Android
{
    public class FormsAppCompatActivity : global::Android.App.Activity
    {
        Application application;
        bool started;

        protected void LoadApplication(Application application)
        {
            this.application = application;
            Platform.Current = new Platform(application);
        }

        protected override void OnStart()
        {
            base.OnStart();
            if (!started)
                application?.SendStart();
            started = true;
        }
    }

    /// <summary>A dialog the app opened, waiting for a button.</summary>
    public class Dialog
    {
        public string Title, Message;
        public string[] Buttons;
        public Action<string> Answer;
    }

    /// <summary>
    /// The platform's part of navigation: the modal stack, the pages on screen, their Appearing and
    /// Disappearing, and the open dialogs.
    /// </summary>
    public class Platform : INavigation
    {
        public static Platform Current { get; internal set; }

        readonly Application application;
        readonly List<Page> modals = new List<Page>();
        List<Page> shown = new List<Page>();

        public List<Dialog> Dialogs { get; } = new List<Dialog>();

        public Platform(Application application)
        {
            this.application = application;
            application.NavigationProxy.Inner = this;
            MessagingCenter.Unsubscribe<Page, AlertArguments>(typeof(Platform), Page.AlertSignalName);
            MessagingCenter.Unsubscribe<Page, ActionSheetArguments>(typeof(Platform), Page.ActionSheetSignalName);
            MessagingCenter.Subscribe<Page, AlertArguments>(typeof(Platform), Page.AlertSignalName, (page, a) =>
                Current.Open(a.Title, a.Message, new[] { a.Accept, a.Cancel }.Where(b => b != null).ToArray(),
                    b => a.SetResult(b == a.Accept && a.Accept != null)));
            MessagingCenter.Subscribe<Page, ActionSheetArguments>(typeof(Platform), Page.ActionSheetSignalName, (page, a) =>
                Current.Open(a.Title, null, new[] { a.Destruction }.Concat(a.Buttons ?? new string[0]).Concat(new[] { a.Cancel })
                    .Where(b => b != null).ToArray(), a.SetResult));
            // A new main page replaces everything on screen, modal pages included, as on Android.
            application.PropertyChanged += (s, e) =>
            {
                if (e.PropertyName == nameof(Application.MainPage))
                {
                    modals.Clear();
                    Refresh();
                }
            };
            Looper.MainLooper.Ran += Refresh;
        }

        void Open(string title, string message, string[] buttons, Action<string> answer)
        {
            var dialog = new Dialog { Title = title, Message = message, Buttons = buttons };
            dialog.Answer = b => { Dialogs.Remove(dialog); answer(b); };
            Dialogs.Add(dialog);
        }

        /// <summary>The pages on screen, outermost first.</summary>
        public List<Page> Shown => shown;

        /// <summary>
        /// Works out the pages on screen after any change, enables them as a renderer would and sends
        /// Disappearing to those that left and Appearing to those that came.
        /// </summary>
        public void Refresh()
        {
            if (Current != this)
                return;
            var now = new List<Page>();
            var page = modals.Count > 0 ? modals[modals.Count - 1] : application.MainPage;
            while (page != null)
            {
                now.Add(page);
                switch (page)
                {
                    case MasterDetailPage md:
                        if (md.IsPresented && md.Master != null)
                            now.Add(md.Master);
                        page = md.Detail;
                        break;
                    case IPageContainer<Page> container:
                        page = container.CurrentPage;
                        break;
                    default:
                        page = null;
                        break;
                }
            }
            if (now.SequenceEqual(shown))
                return;
            var left = shown.Except(now).Reverse().ToList();
            var came = now.Except(shown).ToList();
            shown = now;
            foreach (var p in came)
                Enable(p);
            foreach (var p in left)
                p.SendDisappearing();
            foreach (var p in came)
                p.SendAppearing();
        }

        static void Enable(Page page)
        {
            if (page.IsPlatformEnabled)
                return;
            page.DescendantAdded += (s, e) => { if (e.Element is VisualElement v) v.IsPlatformEnabled = true; };
            page.IsPlatformEnabled = true;
            foreach (var v in page.Descendants().OfType<VisualElement>())
                v.IsPlatformEnabled = true;
            // Every page is laid out at a fixed 360 by 640 in this stub, whereas the real platform
            // lays pages out to the activity's actual size.
            page.Layout(new Rectangle(0, 0, 360, 640));
        }

        /// <summary>The back key: the top page may handle it, else the top modal closes.</summary>
        public bool SendBackButtonPressed()
        {
            if (modals.Count > 0)
            {
                if (!modals[modals.Count - 1].SendBackButtonPressed())
                    application.NavigationProxy.PopModalAsync();
                return true;
            }
            return application.MainPage?.SendBackButtonPressed() ?? false;
        }

        public IReadOnlyList<Page> ModalStack => modals.ToList();   // a copy, as the Android platform gives
        public IReadOnlyList<Page> NavigationStack => new List<Page>();

        public Task PushModalAsync(Page modal) => PushModalAsync(modal, true);
        public Task PushModalAsync(Page modal, bool animated)
        {
            modals.Add(modal);
            Refresh();
            return Task.CompletedTask;
        }

        public Task<Page> PopModalAsync() => PopModalAsync(true);
        public Task<Page> PopModalAsync(bool animated)
        {
            var modal = modals.LastOrDefault();
            if (modal != null)
                modals.RemoveAt(modals.Count - 1);
            Refresh();
            return Task.FromResult(modal);
        }

        const string NotGlobal = "is not supported globally on Android, please use a NavigationPage.";
        public Task PushAsync(Page page) => throw new InvalidOperationException("PushAsync " + NotGlobal);
        public Task PushAsync(Page page, bool animated) => throw new InvalidOperationException("PushAsync " + NotGlobal);
        public Task<Page> PopAsync() => throw new InvalidOperationException("PopAsync " + NotGlobal);
        public Task<Page> PopAsync(bool animated) => throw new InvalidOperationException("PopAsync " + NotGlobal);
        public Task PopToRootAsync() => throw new InvalidOperationException("PopToRootAsync " + NotGlobal);
        public Task PopToRootAsync(bool animated) => throw new InvalidOperationException("PopToRootAsync " + NotGlobal);
        public void InsertPageBefore(Page page, Page before) => throw new InvalidOperationException("InsertPageBefore " + NotGlobal);
        public void RemovePage(Page page) => throw new InvalidOperationException("RemovePage " + NotGlobal);
    }

    class PlatformServices : IPlatformServices
    {
        readonly Looper looper;

        public PlatformServices(Looper looper) => this.looper = looper;

        public bool IsInvokeRequired => !looper.IsCurrentThread;
        /// <summary>
        /// Always Light in this stub, whereas the Android platform follows the system's night-mode
        /// setting.
        /// </summary>
        public OSAppTheme RequestedTheme => OSAppTheme.Light;
        public string RuntimePlatform => Device.Android;

        public void BeginInvokeOnMainThread(Action action) => looper.Post(action);
        public Ticker CreateTicker() => new LooperTicker(looper);
        public Assembly[] GetAssemblies() => AppDomain.CurrentDomain.GetAssemblies();
        public string GetHash(string input) => Convert.ToHexString(SHA256.HashData(Encoding.UTF8.GetBytes(input)));
        public string GetMD5Hash(string input) => Convert.ToHexString(MD5.HashData(Encoding.UTF8.GetBytes(input)));
        public Color GetNamedColor(string name) => Color.Default;

        public double GetNamedSize(NamedSize size, Type targetElementType, bool useOldSizes)
        {
            switch (size)
            {
                case NamedSize.Micro: return 10;
                case NamedSize.Small: case NamedSize.Caption: return 12;
                case NamedSize.Medium: case NamedSize.Subtitle: return 16;
                case NamedSize.Large: case NamedSize.Title: return 22;
                case NamedSize.Header: return 19;
                default: return 14;
            }
        }

        public SizeRequest GetNativeSize(VisualElement view, double widthConstraint, double heightConstraint)
        {
            var text = (view as Label)?.Text ?? (view as Button)?.Text ?? "";
            // The width is estimated at 8 per character of a label's or button's text, at least 40
            // and capped by the width constraint, and the height is always 40, whereas the real
            // platform measures the native view its renderer made; for example, the text
            // "Settings" with no width limit gives 64 by 40.
            var width = Math.Min(double.IsInfinity(widthConstraint) ? 360 : widthConstraint, Math.Max(40, text.Length * 8));
            return new SizeRequest(new Size(width, 40));
        }

        public Task<Stream> GetStreamAsync(Uri uri, CancellationToken cancellationToken) =>
            new HttpClient().GetStreamAsync(uri, cancellationToken);

        public IIsolatedStorageFile GetUserStoreForApplication() => new FolderStorage();

        /// <summary>
        /// Only reports the URI in this stub; the real platform starts an Android view intent for
        /// it.
        /// </summary>
        public void OpenUriAction(Uri uri) => global::Android.Content.Context.ShowStarted("browser: " + uri);

        public void QuitApplication() => looper.Quit();

        public void StartTimer(TimeSpan interval, Func<bool> callback)
        {
            Timer timer = null;
            timer = new Timer(_ => looper.Post(() =>
            {
                if (callback())
                    timer.Change(interval, Timeout.InfiniteTimeSpan);
                else
                    timer.Dispose();
            }), null, interval, Timeout.InfiniteTimeSpan);
        }
    }

    class LooperTicker : Ticker
    {
        readonly Looper looper;
        Timer timer;

        public LooperTicker(Looper looper) => this.looper = looper;

        protected override void EnableTimer() =>
            timer = new Timer(_ => looper.Post(() => SendSignals()), null, 16, 16);

        protected override void DisableTimer() => timer?.Dispose();
    }

    class PhoneDeviceInfo : DeviceInfo
    {
        /// <summary>
        /// Fixed sizes in this stub; the real DeviceInfo reads the display metrics and follows
        /// rotation.
        /// </summary>
        public override Size PixelScreenSize => new Size(1080, 1920);
        public override Size ScaledScreenSize => new Size(360, 640);
        public override double ScalingFactor => 3;
    }

    class SystemResourcesProvider : ISystemResourcesProvider
    {
        /// <summary>
        /// Empty in this stub; the Android provider fills it with the Device.Styles entries, such
        /// as TitleStyle.
        /// </summary>
        public IResourceDictionary GetSystemResources() => new ResourceDictionary();
    }

    class MemoryDeserializer : IDeserializer
    {
        IDictionary<string, object> properties = new Dictionary<string, object>();

        /// <summary>
        /// Properties are kept only in memory and lost when the process ends, whereas the Android
        /// deserializer stores Application.Properties in a file in isolated storage.
        /// </summary>
        public Task<IDictionary<string, object>> DeserializePropertiesAsync() => Task.FromResult(properties);

        public Task SerializePropertiesAsync(IDictionary<string, object> properties)
        {
            this.properties = properties;
            return Task.CompletedTask;
        }
    }

    /// <summary>The app's own storage (image cache), a folder under the temporary directory.</summary>
    class FolderStorage : IIsolatedStorageFile
    {
        static readonly string Root = Path.Combine(Path.GetTempPath(), "dravodor-phone-storage");

        static string Full(string path) => Path.Combine(Root, path);

        public Task CreateDirectoryAsync(string path) => Task.FromResult(Directory.CreateDirectory(Full(path)));
        public Task<bool> GetDirectoryExistsAsync(string path) => Task.FromResult(Directory.Exists(Full(path)));
        public Task<bool> GetFileExistsAsync(string path) => Task.FromResult(File.Exists(Full(path)));
        public Task<DateTimeOffset> GetLastWriteTimeAsync(string path) => Task.FromResult(new DateTimeOffset(File.GetLastWriteTimeUtc(Full(path))));
        public Task<Stream> OpenFileAsync(string path, FileMode mode, FileAccess access) =>
            Task.FromResult<Stream>(new FileStream(Full(path), mode, access));
        public Task<Stream> OpenFileAsync(string path, FileMode mode, FileAccess access, FileShare share) =>
            Task.FromResult<Stream>(new FileStream(Full(path), mode, access, share));
    }
}
