// Stand-in for Xamarin.Forms' Android platform (Xamarin.Forms.Platform.Android): only what
// BriradorDroid calls, with the platform services that Xamarin.Forms.Core asks of it.
using System;
using System.IO;
using System.Reflection;
using System.Security.Cryptography;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using Android.App;
using Android.Content;
using Android.OS;
using Android.Views;
using AndroidX.AppCompat.Widget;
using Xamarin.Forms.Internals;

namespace Xamarin.Forms
{
    public static class Forms
    {
        static bool initialized;

        public static void Init(Context activity, Bundle bundle)
        {
            if (initialized)
                return;
            initialized = true;
            Device.PlatformServices = new PlatformServices { Folder = Path.Combine(activity.FilesDir, "isolated") };
            DependencyService.Register<ISystemResourcesProvider, SystemResourcesProvider>();
            // The alert dialog: the phone shows it and the user taps its first button.
            MessagingCenter.Subscribe<Page, AlertArguments>(typeof(Forms), Page.AlertSignalName, (page, alert) =>
            {
                Host.Shown.Add($"alert: {alert.Title}: {alert.Message} [{alert.Accept ?? alert.Cancel}]");
                alert.SetResult(alert.Accept != null);
            });
        }

        class SystemResourcesProvider : ISystemResourcesProvider
        {
            public IResourceDictionary GetSystemResources() => new ResourceDictionary();
        }

        class PlatformServices : IPlatformServices, IIsolatedStorageFile
        {
            public string Folder;
            /// <summary>
            /// Always false here, where the real platform compares the calling thread with
            /// Android's main looper thread.
            /// </summary>
            public bool IsInvokeRequired => false;
            public string RuntimePlatform => Device.Android;
            public OSAppTheme RequestedTheme => OSAppTheme.Light;

            public void BeginInvokeOnMainThread(Action action) => Host.Post(action);

            public Assembly[] GetAssemblies() => AppDomain.CurrentDomain.GetAssemblies();

            public string GetHash(string input) => GetMD5Hash(input);

            public string GetMD5Hash(string input)
            {
                using (var md5 = MD5.Create())
                    return BitConverter.ToString(md5.ComputeHash(Encoding.UTF8.GetBytes(input))).Replace("-", "");
            }

            // Android's text sizes in device-independent units.
            public double GetNamedSize(NamedSize size, Type targetElementType, bool useOldSizes) =>
                size switch { NamedSize.Micro => 10, NamedSize.Small => 14, NamedSize.Medium => 17, NamedSize.Large => 22, _ => 14 };

            public Color GetNamedColor(string name) => Color.Default;

            // The app's isolated storage: files under the app's folder.
            public IIsolatedStorageFile GetUserStoreForApplication() => this;

            public Task CreateDirectoryAsync(string path) => Task.FromResult(Directory.CreateDirectory(Path.Combine(Folder, path)));

            public Task<bool> GetDirectoryExistsAsync(string path) => Task.FromResult(Directory.Exists(Path.Combine(Folder, path)));

            public Task<bool> GetFileExistsAsync(string path) => Task.FromResult(File.Exists(Path.Combine(Folder, path)));

            public Task<DateTimeOffset> GetLastWriteTimeAsync(string path) =>
                Task.FromResult(new DateTimeOffset(File.GetLastWriteTimeUtc(Path.Combine(Folder, path))));

            public Task<Stream> OpenFileAsync(string path, FileMode mode, FileAccess access) => OpenFileAsync(path, mode, access, FileShare.Read);

            public Task<Stream> OpenFileAsync(string path, FileMode mode, FileAccess access, FileShare share) =>
                Task.FromResult<Stream>(new FileStream(Path.Combine(Folder, path), mode, access, share));

            /// <summary>
            /// Throws here, where the real platform fetches the URI over HTTP.
            /// </summary>
            public Task<Stream> GetStreamAsync(Uri uri, CancellationToken cancellationToken) => throw new NotSupportedException();

            public Ticker CreateTicker() => throw new NotSupportedException();

            public void OpenUriAction(Uri uri) => Host.Shown.Add("browser: " + uri);

            /// <summary>
            /// Throws here, where the real Device.StartTimer calls the callback each interval until
            /// it returns false.
            /// </summary>
            public void StartTimer(TimeSpan interval, Func<bool> callback) => throw new NotSupportedException();

            public void QuitApplication() { }

            /// <summary>
            /// Returns an empty size request here, where the real platform measures the native
            /// view.
            /// </summary>
            public SizeRequest GetNativeSize(VisualElement view, double widthConstraint, double heightConstraint) => new SizeRequest();
        }
    }

    public sealed class ExportRendererAttribute : HandlerAttribute
    {
        public ExportRendererAttribute(Type handler, Type target) : base(handler, target) { }
    }
}

namespace Xamarin.Forms.Platform.Android
{
    public static class ContextExtensions
    {
        // The stand-in phone's screen has two pixels to a device-independent unit.
        public static double FromPixels(this Context self, double pixels) => pixels / 2;
    }

    public class FormsAppCompatActivity : Activity
    {
        /// <summary>
        /// Only sets the current application and sends its start event at once, where the real
        /// activity also builds native views for the application's MainPage.
        /// </summary>
        protected void LoadApplication(Application application)
        {
            Application.Current = application;
            application.SendStart();
        }
    }
}

namespace Xamarin.Forms.Platform.Android.AppCompat
{
    public class NavigationPageRenderer : ViewGroup
    {
        public NavigationPageRenderer(Context context) : base(context) { }

        public NavigationPage Element { get; set; }

        // The toolbar across the top, 56 units high; the pages under it.
        protected override void OnLayout(bool changed, int l, int t, int r, int b)
        {
            int bar = (int)(56 / Context.FromPixels(1));
            ((IPageController)Element).ContainerArea = new Rectangle(0, 56, Context.FromPixels(r - l), Context.FromPixels(b - t - bar));
            for (int i = 0; i < ChildCount; i++)
            {
                var child = GetChildAt(i);
                if (child is Toolbar)
                    child.Layout(0, 0, r - l, bar);
                else
                    child.Layout(0, bar, r - l, b - t);
            }
        }
    }
}
