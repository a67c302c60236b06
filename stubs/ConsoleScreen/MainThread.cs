// The console screen (stand-in for the phone's renderer, screen and touch), its main thread: the loop
// the app runs on, and what Forms.Init gives Xamarin.Forms on a phone (platform services, ticker,
// device info, system resources), here headless.
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Net.Http;
using System.Reflection;
using System.Security.Cryptography;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using Xamarin.Forms;
using Xamarin.Forms.Internals;

namespace ConsoleScreen
{
    /// <summary>One thread running posted actions, due timers and commands; installed as its own
    /// SynchronizationContext so await comes back to it; counts async void operations for idle.</summary>
    sealed class MainThread : SynchronizationContext
    {
        readonly object gate = new object();
        readonly Queue<Action> queue = new Queue<Action>();
        readonly List<(DateTime Due, TimeSpan Every, Func<bool> Tick)> timers = new List<(DateTime, TimeSpan, Func<bool>)>();
        readonly Thread thread;
        readonly Action afterEach;
        readonly Action<Exception> onError;
        int operations;
        bool running;
        DateTime lastActivity = DateTime.UtcNow;

        /// <summary>What the running app's awaits post back to; a new one when the app's process ends.</summary>
        ProcessContext process;
        public ProcessContext Process => process;

        /// <summary>The process whose work runs here: flows from the main thread into what it starts off it.</summary>
        static readonly AsyncLocal<ProcessContext> owner = new AsyncLocal<ProcessContext>();
        public static bool InEndedProcess => owner.Value?.Ended == true;

        public MainThread(Action afterEach, Action<Exception> onError)
        {
            process = new ProcessContext(this);
            Requests.Watch();
            this.afterEach = afterEach;
            this.onError = onError;
            thread = new Thread(Loop) { IsBackground = true, Name = "main" };
            thread.Start();
        }

        public bool IsCurrent => Thread.CurrentThread == thread;

        public override void Post(SendOrPostCallback d, object state) => Enqueue(() => d(state));

        public override void Send(SendOrPostCallback d, object state) => Invoke(() => d(state), Timeout.InfiniteTimeSpan);

        public override SynchronizationContext CreateCopy() => this;

        public override void OperationStarted() { lock (gate) operations++; }

        public override void OperationCompleted() { lock (gate) { operations--; lastActivity = DateTime.UtcNow; } }

        /// <summary>A new app is a new process: what the old one left waiting or scheduled is dropped.</summary>
        public void Forget()
        {
            lock (gate) { operations = 0; timers.Clear(); }
        }

        /// <summary>The app's process ends: what it queued, scheduled or awaits is dropped, now and later.</summary>
        public void End()
        {
            lock (gate) { queue.Clear(); process = new ProcessContext(this); }
            Forget();
            if (IsCurrent) { SetSynchronizationContext(process); owner.Value = process; }
        }

        public void Enqueue(Action action)
        {
            lock (gate) { queue.Enqueue(action); lastActivity = DateTime.UtcNow; Monitor.PulseAll(gate); }
        }

        public void StartTimer(TimeSpan every, Func<bool> tick)
        {
            lock (gate) { timers.Add((DateTime.UtcNow + every, every, tick)); Monitor.PulseAll(gate); }
        }

        /// <summary>Runs the action on this thread and waits for it (false: still blocked after the timeout);
        /// its exception is thrown here.</summary>
        public bool Invoke(Action action, TimeSpan timeout)
        {
            if (IsCurrent) { action(); return true; }
            Exception error = null;
            var done = new ManualResetEventSlim();
            Enqueue(() => { try { action(); } catch (Exception e) { error = e; } finally { done.Set(); } });
            if (!done.Wait(timeout)) return false;
            if (error != null) System.Runtime.ExceptionServices.ExceptionDispatchInfo.Throw(error);
            return true;
        }

        /// <summary>Nothing queued or running, no async void outstanding nor request in flight (unless the app
        /// waits for the user), nothing posted nor answered for the settle time. Timers due later don't count.</summary>
        public bool IsIdle(TimeSpan settle, bool userAwaited)
        {
            lock (gate)
                return queue.Count == 0 && !running && ((operations <= 0 && Requests.InFlight <= 0) || userAwaited)
                    && DateTime.UtcNow - lastActivity >= settle && DateTime.UtcNow - Requests.LastAnswer >= settle;
        }

        void Loop()
        {
            while (true)
            {
                SetSynchronizationContext(process);
                owner.Value = process;
                Action next = null;
                bool byTimer = false;
                lock (gate)
                {
                    while (next == null)
                    {
                        if (queue.Count > 0) { next = queue.Dequeue(); break; }
                        var now = DateTime.UtcNow;
                        var wait = TimeSpan.FromMilliseconds(-1);
                        for (int i = 0; i < timers.Count && next == null; i++)
                        {
                            var t = timers[i];
                            if (t.Due <= now)
                            {
                                timers.RemoveAt(i);
                                next = () => { if (t.Tick()) lock (gate) timers.Add((DateTime.UtcNow + t.Every, t.Every, t.Tick)); };
                                byTimer = true;
                            }
                            else if (wait < TimeSpan.Zero || t.Due - now < wait) wait = t.Due - now;
                        }
                        if (next == null) Monitor.Wait(gate, wait);
                    }
                    running = true;
                }
                try { next(); } catch (Exception e) { onError(e); }
                try { afterEach(); } catch (Exception e) { onError(e); }
                lock (gate)
                {
                    running = false;
                    if (!byTimer) lastActivity = DateTime.UtcNow;
                }
            }
        }
    }

    /// <summary>The HTTP requests in flight in this process, as HttpClient reports them to its diagnostic listener.</summary>
    static class Requests
    {
        static int inFlight;
        static long lastAnswer;
        static IDisposable watching;

        public static int InFlight => Volatile.Read(ref inFlight);
        public static DateTime LastAnswer => new DateTime(Interlocked.Read(ref lastAnswer), DateTimeKind.Utc);

        /// <summary>Starts counting (once; the main thread calls it as it is made).</summary>
        public static void Watch() => watching ??= DiagnosticListener.AllListeners.Subscribe(new Observer<DiagnosticListener>(listener =>
        {
            if (listener.Name == "HttpHandlerDiagnosticListener") listener.Subscribe(new Observer<KeyValuePair<string, object>>(e =>
            {
                // An ended process's threads are gone with it: what it started off the main thread sends nothing more.
                if (e.Key == "System.Net.Http.HttpRequestOut.Start" && MainThread.InEndedProcess) throw new OperationCanceledException("The app's process has ended.");
                if (e.Key == "System.Net.Http.HttpRequestOut.Start") Interlocked.Increment(ref inFlight);
                else if (e.Key == "System.Net.Http.HttpRequestOut.Stop") { Interlocked.Exchange(ref lastAnswer, DateTime.UtcNow.Ticks); Interlocked.Decrement(ref inFlight); }
            }));
        }));

        sealed class Observer<T> : IObserver<T>
        {
            readonly Action<T> next;
            public Observer(Action<T> next) { this.next = next; }
            public void OnNext(T value) => next(value);
            public void OnError(Exception error) { }
            public void OnCompleted() { }
        }
    }

    /// <summary>One app process's view of the main thread: once the process has ended, its posts are dropped.</summary>
    sealed class ProcessContext : SynchronizationContext
    {
        readonly MainThread main;
        public ProcessContext(MainThread main) { this.main = main; }
        public bool Ended => main.Process != this;
        public override void Post(SendOrPostCallback d, object state) { if (!Ended) main.Post(d, state); }
        public override void Send(SendOrPostCallback d, object state) { if (!Ended) main.Send(d, state); }
        public override SynchronizationContext CreateCopy() => this;
        public override void OperationStarted() { if (!Ended) main.OperationStarted(); }
        public override void OperationCompleted() { if (!Ended) main.OperationCompleted(); }
    }

    sealed class PlatformServices : IPlatformServices
    {
        readonly MainThread main;
        static readonly HttpClient http = new HttpClient();

        public PlatformServices(MainThread main) { this.main = main; }

        public bool IsInvokeRequired => !main.IsCurrent;
        public OSAppTheme RequestedTheme => OSAppTheme.Light;
        public string RuntimePlatform => Device.Android;
        public void BeginInvokeOnMainThread(Action action) => main.Enqueue(action);
        public void StartTimer(TimeSpan interval, Func<bool> callback) => main.StartTimer(interval, callback);
        public Ticker CreateTicker() => new NoTicker();
        public Assembly[] GetAssemblies() => AppDomain.CurrentDomain.GetAssemblies();
        public string GetHash(string input) => Convert.ToHexString(SHA256.HashData(Encoding.UTF8.GetBytes(input))).ToLowerInvariant();
        public string GetMD5Hash(string input) => Convert.ToHexString(MD5.HashData(Encoding.UTF8.GetBytes(input))).ToLowerInvariant();
        public Color GetNamedColor(string name) => Color.Default;
        public Task<Stream> GetStreamAsync(Uri uri, CancellationToken cancellationToken) => http.GetStreamAsync(uri, cancellationToken);
        public IIsolatedStorageFile GetUserStoreForApplication() => new FolderStore();
        public void OpenUriAction(Uri uri) => Console.WriteLine("[browser] " + uri);
        public void QuitApplication() => Screen.Current.Note("[app closed]");
        public SizeRequest GetNativeSize(VisualElement view, double widthConstraint, double heightConstraint) => new SizeRequest(new Size(100, 20));

        public double GetNamedSize(NamedSize size, Type targetElementType, bool useOldSizes) => size switch
        {
            NamedSize.Micro => 10, NamedSize.Small => 14, NamedSize.Medium => 17, NamedSize.Large => 22,
            NamedSize.Body => 16, NamedSize.Caption => 12, NamedSize.Header => 96, NamedSize.Title => 24,
            NamedSize.Subtitle => 16, _ => 14,
        };
    }

    /// <summary>No frames on a console: animations finish at once.</summary>
    sealed class NoTicker : Ticker
    {
        public override bool SystemEnabled => false;
        protected override void EnableTimer() { }
        protected override void DisableTimer() { }
    }

    /// <summary>A 1080x1920 phone at 3x.</summary>
    sealed class PhoneInfo : DeviceInfo
    {
        public override Size PixelScreenSize => new Size(1080, 1920);
        public override Size ScaledScreenSize => new Size(360, 640);
        public override double ScalingFactor => 3;
    }

    /// <summary>What Application's constructor asks for: the system styles.</summary>
    sealed class SystemResources : ISystemResourcesProvider
    {
        public IResourceDictionary GetSystemResources()
        {
            var resources = new ResourceDictionary();
            foreach (var key in new[] { Device.Styles.TitleStyleKey, Device.Styles.SubtitleStyleKey, Device.Styles.BodyStyleKey,
                Device.Styles.ListItemTextStyleKey, Device.Styles.ListItemDetailTextStyleKey, Device.Styles.CaptionStyleKey })
                resources[key] = new Style(typeof(Label));
            return resources;
        }
    }

    /// <summary>The app's isolated storage (Xamarin caches downloaded images there): a folder in the temp directory.</summary>
    sealed class FolderStore : IIsolatedStorageFile
    {
        static readonly string root = Path.Combine(Path.GetTempPath(), "chatpointx-store");

        static string Full(string path) => Path.Combine(root, path);

        public Task CreateDirectoryAsync(string path) { Directory.CreateDirectory(Full(path)); return Task.CompletedTask; }
        public Task<bool> GetDirectoryExistsAsync(string path) => Task.FromResult(Directory.Exists(Full(path)));
        public Task<bool> GetFileExistsAsync(string path) => Task.FromResult(File.Exists(Full(path)));
        public Task<DateTimeOffset> GetLastWriteTimeAsync(string path) => Task.FromResult(new DateTimeOffset(File.GetLastWriteTimeUtc(Full(path))));
        public Task<Stream> OpenFileAsync(string path, FileMode mode, FileAccess access) => Task.FromResult<Stream>(new FileStream(Full(path), mode, access));
        public Task<Stream> OpenFileAsync(string path, FileMode mode, FileAccess access, FileShare share) => Task.FromResult<Stream>(new FileStream(Full(path), mode, access, share));
    }
}
