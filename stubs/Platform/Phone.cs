// Stand-in for the Xamarin.Forms platform of a phone (Android, iOS), which no registry serves for
// these machines. It does for the shared code what a platform does: device services, the
// properties store, platform-enabled pages with focus, alerts, and the rows a list shows.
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
using Xamarin.Forms;
using Xamarin.Forms.Internals;

namespace Platform
{
    public static class Phone
    {
        static readonly object AlertSubscriber = new object();

        /// <summary>
        /// Answers each alert: true for its accept button. The default taps accept.
        /// </summary>
        public static Func<AlertArguments, bool> AnswerAlert { get; set; } = alert => true;

        /// <summary>
        /// The addresses the app asked the phone to open, in order.
        /// </summary>
        public static List<Uri> Opened { get; } = new List<Uri>();

        /// <summary>
        /// The app's saved properties; they outlive an App, as a phone's app storage does.
        /// </summary>
        public static Dictionary<string, object> SavedProperties { get; } = new Dictionary<string, object>();

        public static void Init()
        {
            Device.PlatformServices = new Services();
            DependencyService.RegisterSingleton<ISystemResourcesProvider>(new SystemResources());
            DependencyService.RegisterSingleton<IDeserializer>(new PropertiesStore());
            MessagingCenter.Unsubscribe<Page, AlertArguments>(AlertSubscriber, Page.AlertSignalName);
            MessagingCenter.Subscribe<Page, AlertArguments>(AlertSubscriber, Page.AlertSignalName, (page, alert) =>
            {
                Console.WriteLine($"Alert: {alert.Title}: {alert.Message}");
                alert.SetResult(AnswerAlert(alert));
            });
        }

        /// <summary>
        /// Loads the app as its main activity would: every page and view in its tree, now and
        /// later, gets the platform.
        /// </summary>
        public static void Load(Application app)
        {
            app.DescendantAdded += (sender, e) => Show(e.Element);
            Show(app.MainPage);
        }

        /// <summary>
        /// Attaches the platform to an element and its descendants, as a renderer does when it
        /// shows them: platform-enabled, and focused when they ask for focus.
        /// </summary>
        public static void Show(Element element)
        {
            foreach (var view in new[] { element }.Concat(element.Descendants()).OfType<VisualElement>())
            {
                if (view.IsPlatformEnabled)
                    continue;
                view.IsPlatformEnabled = true;
                view.FocusChangeRequested += (sender, e) =>
                {
                    view.SetValueFromRenderer(VisualElement.IsFocusedPropertyKey, e.Focus);
                    e.Result = true;
                };
            }
        }

        /// <summary>
        /// The rows a list shows, each cell shown.
        /// </summary>
        public static List<Cell> Rows(ListView list)
        {
            var items = ((ITemplatedItemsView<Cell>)list).TemplatedItems;
            var rows = Enumerable.Range(0, items.Count).Select(i => items[i]).ToList();
            rows.ForEach(Show);
            return rows;
        }

        /// <summary>
        /// The text of each visible label under the element, level by level.
        /// </summary>
        public static List<string> Texts(Element element) =>
            element.Descendants().OfType<Label>().Where(label => label.IsVisible).Select(label => label.Text).ToList();

        class Services : IPlatformServices
        {
            public bool IsInvokeRequired => false;
            public OSAppTheme RequestedTheme => OSAppTheme.Light;
            public string RuntimePlatform => Device.Android;

            public void BeginInvokeOnMainThread(Action action) => action();
            public Ticker CreateTicker() => new TimerTicker();
            public Assembly[] GetAssemblies() => AppDomain.CurrentDomain.GetAssemblies();
            public string GetHash(string input) => GetMD5Hash(input);
            public string GetMD5Hash(string input) => Convert.ToHexString(MD5.HashData(Encoding.UTF8.GetBytes(input)));
            public Color GetNamedColor(string name) => Color.Default;
            public SizeRequest GetNativeSize(VisualElement view, double widthConstraint, double heightConstraint) => new SizeRequest();
            public IIsolatedStorageFile GetUserStoreForApplication() => new AppStorage();
            public void QuitApplication() => throw new NotSupportedException();

            public double GetNamedSize(NamedSize size, Type targetElementType, bool useOldSizes)
            {
                switch (size)
                {
                    case NamedSize.Micro: return 10;
                    case NamedSize.Small: return 12;
                    case NamedSize.Medium: return 17;
                    case NamedSize.Large: return 22;
                    default: return 14;
                }
            }

            public async Task<Stream> GetStreamAsync(Uri uri, CancellationToken cancellationToken) =>
                await new HttpClient().GetStreamAsync(uri, cancellationToken);

            public void OpenUriAction(Uri uri)
            {
                Console.WriteLine($"Open: {uri}");
                Opened.Add(uri);
            }

            public void StartTimer(TimeSpan interval, Func<bool> callback)
            {
                Task.Run(async () =>
                {
                    do
                        await Task.Delay(interval);
                    while (callback());
                });
            }
        }

        class TimerTicker : Ticker
        {
            Timer timer;

            protected override void EnableTimer() =>
                timer = new Timer(state => SendSignals(), null, 0, 16);

            protected override void DisableTimer() => timer?.Dispose();
        }

        /// <summary>
        /// The app's own files, in a folder of this machine's temporary files.
        /// </summary>
        class AppStorage : IIsolatedStorageFile
        {
            static readonly string Root = Directory.CreateDirectory(Path.Combine(Path.GetTempPath(), "phone-app-storage")).FullName;

            static string Full(string path) => Path.Combine(Root, path);

            public Task CreateDirectoryAsync(string path) => Task.FromResult(Directory.CreateDirectory(Full(path)));
            public Task<bool> GetDirectoryExistsAsync(string path) => Task.FromResult(Directory.Exists(Full(path)));
            public Task<bool> GetFileExistsAsync(string path) => Task.FromResult(File.Exists(Full(path)));
            public Task<DateTimeOffset> GetLastWriteTimeAsync(string path) => Task.FromResult(new DateTimeOffset(File.GetLastWriteTimeUtc(Full(path))));
            public Task<Stream> OpenFileAsync(string path, FileMode mode, FileAccess access) => OpenFileAsync(path, mode, access, FileShare.None);
            public Task<Stream> OpenFileAsync(string path, FileMode mode, FileAccess access, FileShare share) =>
                Task.FromResult<Stream>(new FileStream(Full(path), mode, access, share));
        }

        class SystemResources : ISystemResourcesProvider
        {
            public IResourceDictionary GetSystemResources() => new ResourceDictionary();
        }

        class PropertiesStore : IDeserializer
        {
            public Task<IDictionary<string, object>> DeserializePropertiesAsync()
            {
                lock (SavedProperties)
                    return Task.FromResult<IDictionary<string, object>>(new Dictionary<string, object>(SavedProperties));
            }

            public Task SerializePropertiesAsync(IDictionary<string, object> properties)
            {
                lock (SavedProperties)
                {
                    SavedProperties.Clear();
                    foreach (var property in properties)
                        SavedProperties.Add(property.Key, property.Value);
                }
                return Task.CompletedTask;
            }
        }
    }
}
