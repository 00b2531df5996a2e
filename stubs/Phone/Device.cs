// Stand-in for the phone's device layer: what MAUI's platform part gives on a phone (a UI thread
// with its dispatcher, SecureStorage, the file system, clipboard, e-mail, browser, device and
// display info), for running the app headless on plain net10.0.
using System.Collections.Concurrent;
using System.Reflection;
using System.Text.Json;
using Microsoft.Maui;
using Microsoft.Maui.ApplicationModel;
using Microsoft.Maui.ApplicationModel.Communication;
using Microsoft.Maui.ApplicationModel.DataTransfer;
using Microsoft.Maui.Devices;
using Microsoft.Maui.Dispatching;
using Microsoft.Maui.Storage;

namespace Phone;

public static class Device
{
    static readonly object gate = new();
    static UiThread ui;

    /// <summary>Folder that holds what the phone keeps between starts (TCG_PHONE_DIR).</summary>
    public static string Folder { get; } = Environment.GetEnvironmentVariable("TCG_PHONE_DIR") ?? Path.Combine(Path.GetTempPath(), "tcg-phone");
    /// <summary>Exceptions that reached the UI thread unhandled (a phone would have crashed).</summary>
    public static ConcurrentQueue<Exception> Crashes { get; } = new();
    public static string ClipboardText { get; internal set; }
    public static List<EmailMessage> EmailsComposed { get; } = new();
    public static List<Uri> BrowserOpened { get; } = new();

    public static void Install()
    {
        lock (gate)
        {
            if (ui != null) return;
            Directory.CreateDirectory(Path.Combine(Folder, "cache"));
            // The phone's locale.
            System.Globalization.CultureInfo.DefaultThreadCurrentCulture = new System.Globalization.CultureInfo("en-US");
            ui = new UiThread();
            DispatcherProvider.SetCurrent(new Provider());
            typeof(MainThread).GetMethod("SetCustomImplementation", BindingFlags.Static | BindingFlags.NonPublic)
                .Invoke(null, new object[] { (Func<bool>)(() => !ui.IsDispatchRequired), (Action<Action>)(a => ui.Dispatch(a)) });
            SetDefault(typeof(SecureStorage), new FileSecureStorage());
            SetDefault(typeof(FileSystem), new PhoneFileSystem());
            SetDefault(typeof(Clipboard), new PhoneClipboard());
            SetDefault(typeof(Email), new PhoneEmail());
            SetDefault(typeof(Browser), new PhoneBrowser());
            SetDefault(typeof(DeviceInfo), new PhoneInfo());
            SetDefault(typeof(DeviceDisplay), new PhoneDisplay());
            Microsoft.Maui.Controls.DependencyService.Register<Microsoft.Maui.Controls.Internals.IFontNamedSizeService, FontSizes>();
        }
    }

    /// <summary>Wipes what the device keeps: secure storage, clipboard, sent mails and opened links.</summary>
    public static void Clear()
    {
        SecureStorage.RemoveAll();
        ClipboardText = null;
        EmailsComposed.Clear();
        BrowserOpened.Clear();
    }

    public static Task Run(Action action) => Run(() => { action(); return Task.CompletedTask; });
    public static Task<T> Run<T>(Func<T> func) => Run(() => Task.FromResult(func()));
    public static Task Run(Func<Task> func) => Run(async () => { await func(); return true; });

    /// <summary>Runs the function on the UI thread and hands back what it returns.</summary>
    public static Task<T> Run<T>(Func<Task<T>> func)
    {
        var done = new TaskCompletionSource<T>(TaskCreationOptions.RunContinuationsAsynchronously);
        ui.Dispatch(async () =>
        {
            try { done.SetResult(await func()); }
            catch (Exception ex) { done.SetException(ex); }
        });
        return done.Task;
    }

    static void SetDefault(Type type, object implementation)
    {
        var method = type.GetMethod("SetDefault", BindingFlags.Static | BindingFlags.NonPublic | BindingFlags.Public)
            ?? type.GetMethod("SetCurrent", BindingFlags.Static | BindingFlags.NonPublic | BindingFlags.Public);
        method.Invoke(null, new[] { implementation });
    }

    class Provider : IDispatcherProvider
    {
        public IDispatcher GetForCurrentThread() => ui;
    }

    /// <summary>One thread that runs posted work in order, as a phone's main thread does.</summary>
    class UiThread : SynchronizationContext, IDispatcher
    {
        readonly BlockingCollection<Action> queue = new();
        readonly Thread thread;

        public UiThread()
        {
            thread = new Thread(Loop) { IsBackground = true, Name = "UI" };
            thread.Start();
        }

        void Loop()
        {
            SetSynchronizationContext(this);
            foreach (var action in queue.GetConsumingEnumerable())
            {
                try { action(); }
                catch (Exception ex)
                {
                    Crashes.Enqueue(ex);
                    Console.WriteLine($"[crash] {ex}");
                }
            }
        }

        public override void Post(SendOrPostCallback d, object state) => queue.Add(() => d(state));
        public override void Send(SendOrPostCallback d, object state)
        {
            if (!IsDispatchRequired) { d(state); return; }
            using var done = new ManualResetEventSlim();
            queue.Add(() => { try { d(state); } finally { done.Set(); } });
            done.Wait();
        }
        public override SynchronizationContext CreateCopy() => this;

        public bool IsDispatchRequired => Thread.CurrentThread != thread;
        public bool Dispatch(Action action) { queue.Add(action); return true; }
        public bool DispatchDelayed(TimeSpan delay, Action action)
        {
            Task.Delay(delay).ContinueWith(_ => queue.Add(action));
            return true;
        }
        public IDispatcherTimer CreateTimer() => new Timer(this);
    }

    class Timer : IDispatcherTimer
    {
        readonly IDispatcher dispatcher;
        System.Threading.Timer timer;
        public Timer(IDispatcher dispatcher) => this.dispatcher = dispatcher;
        public TimeSpan Interval { get; set; }
        public bool IsRepeating { get; set; } = true;
        public bool IsRunning => timer != null;
        public event EventHandler Tick;
        public void Start()
        {
            Stop();
            timer = new System.Threading.Timer(_ => dispatcher.Dispatch(() =>
            {
                if (!IsRepeating) Stop();
                Tick?.Invoke(this, EventArgs.Empty);
            }), null, Interval, IsRepeating ? Interval : Timeout.InfiniteTimeSpan);
        }
        public void Stop() { timer?.Dispose(); timer = null; }
    }

    /// <summary>Secure storage kept as a JSON file, so a restart finds what was saved.</summary>
    class FileSecureStorage : ISecureStorage
    {
        readonly string file = Path.Combine(Folder, "securestorage.json");
        readonly object sync = new();

        Dictionary<string, string> Read() => File.Exists(file)
            ? JsonSerializer.Deserialize<Dictionary<string, string>>(File.ReadAllText(file)) : new();
        void Change(Action<Dictionary<string, string>> change)
        {
            lock (sync)
            {
                var values = Read();
                change(values);
                File.WriteAllText(file, JsonSerializer.Serialize(values));
            }
        }

        public Task<string> GetAsync(string key)
        {
            lock (sync) return Task.FromResult(Read().TryGetValue(key, out var value) ? value : null);
        }
        public Task SetAsync(string key, string value) { Change(v => v[key] = value); return Task.CompletedTask; }
        public bool Remove(string key) { bool removed = false; Change(v => removed = v.Remove(key)); return removed; }
        public void RemoveAll() => Change(v => v.Clear());
    }

    class PhoneFileSystem : IFileSystem
    {
        public string CacheDirectory => Path.Combine(Folder, "cache");
        public string AppDataDirectory => Folder;
        /// <summary>
        /// Opens the name as a path on disk, relative to the working directory, unlike MAUI, which
        /// reads a file bundled in the app package.
        /// </summary>
        public Task<Stream> OpenAppPackageFileAsync(string filename) => Task.FromResult<Stream>(File.OpenRead(filename));
        public Task<bool> AppPackageFileExistsAsync(string filename) => Task.FromResult(File.Exists(filename));
    }

    class PhoneClipboard : IClipboard
    {
        public bool HasText => !string.IsNullOrEmpty(ClipboardText);
        public event EventHandler<EventArgs> ClipboardContentChanged;
        public Task SetTextAsync(string text)
        {
            ClipboardText = text;
            ClipboardContentChanged?.Invoke(this, EventArgs.Empty);
            return Task.CompletedTask;
        }
        public Task<string> GetTextAsync() => Task.FromResult(ClipboardText);
    }

    class PhoneEmail : IEmail
    {
        public bool IsComposeSupported => true;
        /// <summary>
        /// No mail composer opens, unlike MAUI on a phone. The message is only logged and kept in
        /// EmailsComposed.
        /// </summary>
        public Task ComposeAsync(EmailMessage message)
        {
            Console.WriteLine($"[email] to {string.Join(", ", message?.To ?? new())}: {message?.Subject}");
            EmailsComposed.Add(message);
            return Task.CompletedTask;
        }
    }

    class PhoneBrowser : IBrowser
    {
        /// <summary>
        /// No browser starts and the result is always true. The link is only logged and kept in
        /// BrowserOpened.
        /// </summary>
        public Task<bool> OpenAsync(Uri uri, BrowserLaunchOptions options)
        {
            Console.WriteLine($"[browser] {uri}");
            BrowserOpened.Add(uri);
            return Task.FromResult(true);
        }
    }

    class PhoneInfo : IDeviceInfo
    {
        /// <summary>
        /// Every value here is fixed and reports an Android virtual phone, whereas MAUI reads these
        /// from the real device.
        /// </summary>
        public string Model => "Headless";
        public string Manufacturer => "Stand-in";
        public string Name => "phone";
        public string VersionString => "1.0";
        public Version Version => new(1, 0);
        public DevicePlatform Platform => DevicePlatform.Android;
        public DeviceIdiom Idiom => DeviceIdiom.Phone;
        public DeviceType DeviceType => DeviceType.Virtual;
    }

    /// <summary>The phone's named font sizes, in device-independent units.</summary>
    class FontSizes : Microsoft.Maui.Controls.Internals.IFontNamedSizeService
    {
        public double GetNamedSize(Microsoft.Maui.Controls.NamedSize size, Type targetElementType, bool useOldSizes) => size switch
        {
            Microsoft.Maui.Controls.NamedSize.Micro => 10,
            Microsoft.Maui.Controls.NamedSize.Small or Microsoft.Maui.Controls.NamedSize.Body or Microsoft.Maui.Controls.NamedSize.Header => 14,
            Microsoft.Maui.Controls.NamedSize.Medium => 17,
            Microsoft.Maui.Controls.NamedSize.Large => 22,
            Microsoft.Maui.Controls.NamedSize.Title => 24,
            Microsoft.Maui.Controls.NamedSize.Subtitle => 16,
            Microsoft.Maui.Controls.NamedSize.Caption => 12,
            _ => 14
        };
    }

    class PhoneDisplay : IDeviceDisplay
    {
        public bool KeepScreenOn { get; set; }
        /// <summary>
        /// A fixed 1080×2340 portrait display at density 2.75, unlike MAUI, which reports the real
        /// screen.
        /// </summary>
        public DisplayInfo MainDisplayInfo => new(1080, 2340, 2.75, DisplayOrientation.Portrait, DisplayRotation.Rotation0);
        /// <summary>
        /// Handlers are dropped, so this event is never raised, even where MAUI would report
        /// rotation or display changes.
        /// </summary>
        public event EventHandler<DisplayInfoChangedEventArgs> MainDisplayInfoChanged { add { } remove { } }
    }
}
