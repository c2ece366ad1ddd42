// Stand-in for Xamarin.Forms' Android platform start-up (Xamarin.Forms.Forms.Init): the
// platform services Device calls (main thread, timers, hashes, sizes, opening addresses) and the
// system styles every Application reads. Safe to call more than once.
using System;
using System.Collections.Generic;
using System.IO;
using System.Net.Http;
using System.Reflection;
using System.Security.Cryptography;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using Android.App;
using Android.Content;
using Android.OS;
using Xamarin.Forms.Internals;

namespace Xamarin.Forms
{
    public static class Forms
    {
        private static readonly PlatformServices Services = new PlatformServices();

        public static void Init(Context activity, Bundle bundle)
        {
            if (activity is Activity)
                Android.App.Application.Context = activity;
            Device.SetIdiom(TargetIdiom.Phone);
            Device.PlatformServices = Services;
            DependencyService.Register<ISystemResourcesProvider, SystemResourcesProvider>();
        }
    }

    internal sealed class SystemResourcesProvider : ISystemResourcesProvider
    {
        // The Device.Styles label styles, sized by the named sizes below.
        public IResourceDictionary GetSystemResources()
        {
            var resources = new ResourceDictionary();
            var sizes = new Dictionary<string, NamedSize>
            {
                [Device.Styles.TitleStyleKey] = NamedSize.Large,
                [Device.Styles.SubtitleStyleKey] = NamedSize.Medium,
                [Device.Styles.BodyStyleKey] = NamedSize.Default,
                [Device.Styles.CaptionStyleKey] = NamedSize.Small,
                [Device.Styles.ListItemTextStyleKey] = NamedSize.Medium,
                [Device.Styles.ListItemDetailTextStyleKey] = NamedSize.Small,
            };
            foreach (var size in sizes)
            {
                var style = new Style(typeof(Label));
                style.Setters.Add(new Setter { Property = Label.FontSizeProperty, Value = Device.GetNamedSize(size.Value, typeof(Label)) });
                resources.Add(size.Key, style);
            }
            return resources;
        }
    }

    internal sealed class PlatformServices : IPlatformServices
    {
        private static readonly HttpClient Http = new HttpClient();
        private static readonly HashSet<Timer> Timers = new HashSet<Timer>();

        public bool IsInvokeRequired => false;

        public string RuntimePlatform => Device.Android;

        public OSAppTheme RequestedTheme => OSAppTheme.Light;

        // One thread plays the main thread: the action runs at once, on the caller's thread.
        public void BeginInvokeOnMainThread(Action action) => action();

        public Ticker CreateTicker() => new TimerTicker();

        public Assembly[] GetAssemblies() => AppDomain.CurrentDomain.GetAssemblies();

        public string GetHash(string input) => GetMD5Hash(input);

        public string GetMD5Hash(string input) => Convert.ToHexStringLower(MD5.HashData(Encoding.UTF8.GetBytes(input)));

        public double GetNamedSize(NamedSize size, Type targetElementType, bool useOldSizes)
        {
            switch (size)
            {
                case NamedSize.Micro: return 10;
                case NamedSize.Small: return 12;
                case NamedSize.Medium: return 16;
                case NamedSize.Large: return 22;
                case NamedSize.Body: return 16;
                case NamedSize.Caption: return 12;
                case NamedSize.Header: return 96;
                case NamedSize.Subtitle: return 16;
                case NamedSize.Title: return 24;
                default: return 14;
            }
        }

        public Color GetNamedColor(string name) => Color.Default;

        public Task<Stream> GetStreamAsync(Uri uri, CancellationToken cancellationToken) => Http.GetStreamAsync(uri, cancellationToken);

        public IIsolatedStorageFile GetUserStoreForApplication()
        {
            string folder = Path.Combine(Android.OS.Environment.ExternalStorageDirectory.AbsolutePath, "data", Android.App.Application.Context.PackageName);
            return new FolderStorage(folder);
        }

        // The browser is another app: the view intent is recorded and printed.
        public void OpenUriAction(Uri uri)
        {
            var intent = new Intent(Intent.ActionView).SetDataAndType(new Android.Net.Uri(uri.ToString()), null);
            Android.App.Application.Context.StartActivity(intent);
        }

        // Runs the callback every interval until it returns false; the set keeps running timers alive.
        public void StartTimer(TimeSpan interval, Func<bool> callback)
        {
            Timer timer = null;
            timer = new Timer(_ =>
            {
                if (callback())
                {
                    timer.Change(interval, Timeout.InfiniteTimeSpan);
                    return;
                }
                lock (Timers)
                    Timers.Remove(timer);
                timer.Dispose();
            });
            lock (Timers)
                Timers.Add(timer);
            timer.Change(interval, Timeout.InfiniteTimeSpan);
        }

        public void QuitApplication() => Console.WriteLine("QuitApplication");

        // No native views measure anything here.
        public SizeRequest GetNativeSize(VisualElement view, double widthConstraint, double heightConstraint) => new SizeRequest(Size.Zero);
    }

    // Animation frames about 60 times a second while animations run.
    internal sealed class TimerTicker : Ticker
    {
        private Timer _timer;

        protected override void EnableTimer() => _timer = new Timer(_ => SendSignals(-1), null, 0, 16);

        protected override void DisableTimer()
        {
            _timer?.Dispose();
            _timer = null;
        }
    }

    // The application's private files, kept in one folder.
    internal sealed class FolderStorage : IIsolatedStorageFile
    {
        private readonly string _root;

        public FolderStorage(string root)
        {
            _root = root;
            Directory.CreateDirectory(root);
        }

        public Task CreateDirectoryAsync(string path) => Task.FromResult(Directory.CreateDirectory(Full(path)));

        public Task<bool> GetDirectoryExistsAsync(string path) => Task.FromResult(Directory.Exists(Full(path)));

        public Task<bool> GetFileExistsAsync(string path) => Task.FromResult(File.Exists(Full(path)));

        public Task<DateTimeOffset> GetLastWriteTimeAsync(string path) => Task.FromResult(new DateTimeOffset(File.GetLastWriteTimeUtc(Full(path))));

        public Task<Stream> OpenFileAsync(string path, FileMode mode, FileAccess access) => OpenFileAsync(path, mode, access, FileShare.Read);

        public Task<Stream> OpenFileAsync(string path, FileMode mode, FileAccess access, FileShare share) => Task.FromResult<Stream>(new FileStream(Full(path), mode, access, share));

        private string Full(string path) => Path.Combine(_root, path);
    }
}
