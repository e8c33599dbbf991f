// Stands in for the phone (the Android device and Xamarin.Forms' platform renderers, which are not here).
// It plays the device's part for Xamarin.Forms' own core: a main-thread queue with a SynchronizationContext
// (so `await` resumes on it), answers to DisplayAlert/DisplayActionSheet, IsPlatformEnabled and
// Appearing/Disappearing for the pages shown, the app's IDownloader, the share sheet, the key store folder, and the start of ShoppingApp.App.
// Nothing is drawn or laid out. Tests drive the app through the static class Phone.
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net.Http;
using System.Reflection;
using System.Security.Cryptography;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using ShoppingApp.Controls;
using Xamarin.Forms;
using Xamarin.Forms.Internals;

namespace PhoneStandIn
{
    /// <summary>An alert or action sheet (Kind "ALERT"/"ACTIONSHEET") and the button the phone tapped.</summary>
    public sealed record Dialog(string Kind, Page Page, string Title, string Message, IReadOnlyList<string> Buttons, string Answer)
    {
        public override string ToString() => Kind == "ALERT"
            ? $"ALERT {Title}: {Message} -> {Answer}" : $"ACTIONSHEET {Title}: [{string.Join(", ", Buttons)}] -> {Answer}";
    }

    public static class Phone
    {
        static readonly object gate = new object(), subscriber = new object();
        static readonly List<string> log = new List<string>();
        static readonly List<Dialog> dialogs = new List<Dialog>();
        static readonly List<Exception> errors = new List<Exception>();
        static List<Page> shown = new List<Page>();
        static bool initialized, refreshing;

        /// <summary>Answers for the next dialogs with a choice: a button's text, or a bool (alert: accept/cancel;
        /// action sheet: first button/cancel). One-button alerts take none. Empty: accept, or cancel.</summary>
        public static readonly ConcurrentQueue<object> Answers = new ConcurrentQueue<object>();
        /// <summary>The phone's data folder (isolated storage, FilesDir).</summary>
        public static string DataDir { get; set; } = Path.Combine(Path.GetTempPath(), "shoppingapp-phone");
        public static string FilesDir => Path.Combine(DataDir, "files");
        public static bool Echo { get; set; } = true;   // print the log lines on the console
        public static TimeSpan Timeout { get; set; } = TimeSpan.FromSeconds(30);
        public static ShoppingApp.App App { get; private set; }
        internal static MainLoop Loop { get; private set; }

        /// <summary>START, PAGE, ALERT, ACTIONSHEET, BACK, SAVED, SHARED, CRASH, ERROR lines.</summary>
        public static IReadOnlyList<string> Log { get { lock (gate) return log.ToList(); } }
        public static IReadOnlyList<Dialog> Dialogs { get { lock (gate) return dialogs.ToList(); } }
        /// <summary>Exceptions escaping main-thread code (crashes), and answers matching no button.</summary>
        public static IReadOnlyList<Exception> Errors { get { lock (gate) return errors.ToList(); } }

        /// <summary>Starts a fresh App (stopping any running one); clears Log, Dialogs, Errors, not Answers.</summary>
        public static void Start(string configHost, string installation = null)
        {
            Stop();
            Init();
            lock (gate) { log.Clear(); dialogs.Clear(); errors.Clear(); }
            shown = new List<Page>();
            Loop = new MainLoop();
            Run(() =>
            {
                IPClient.ServidorConfig = configHost;
                if (installation != null) IPClient.IDinstalacion = installation;
                var app = App = new ShoppingApp.App();
                app.PropertyChanged += (s, e) => { if (e.PropertyName == nameof(Application.MainPage)) Wake(s); };
                app.ModalPushed += (s, e) => Wake(s);
                app.ModalPopped += (s, e) => Wake(s);
                app.DescendantAdded += (s, e) =>
                {
                    // A Shell's content page gets Appearing from core as it is made: enable it first.
                    if (s == App && e.Element is Page { Parent: ShellContent } page) page.IsPlatformEnabled = true;
                    Wake(s);
                };
                app.DescendantRemoved += (s, e) => Wake(s);
                Note($"START {configHost} {IPClient.IDinstalacion}");
                app.SendStart();
            });
        }

        /// <summary>Ends the app: its main thread stops, what it had queued is dropped.</summary>
        public static void Stop()
        {
            var loop = Loop;
            if (loop == null || loop.Stopped) return;
            loop.Stop();
            if (!loop.IsCurrent) loop.Thread.Join(TimeSpan.FromSeconds(5));
            App = null;
        }

        public static void Run(Action action) => Run<object>(() => { action(); return null; });

        /// <summary>Runs func on the main thread; returns its result or rethrows its exception.</summary>
        public static T Run<T>(Func<T> func)
        {
            var loop = Loop ?? throw new InvalidOperationException("Phone not started");
            if (loop.IsCurrent) return func();
            if (loop.Stopped) throw new InvalidOperationException("Phone stopped");
            var done = new TaskCompletionSource<T>(TaskCreationOptions.RunContinuationsAsynchronously);
            loop.Enqueue(() => { try { done.SetResult(func()); } catch (Exception e) { done.SetException(e); } });
            int got = WaitHandle.WaitAny(new[] { ((IAsyncResult)done.Task).AsyncWaitHandle, loop.StoppedEvent }, Timeout);
            if (got == WaitHandle.WaitTimeout) throw new TimeoutException("Main thread busy for " + Timeout);
            if (!done.Task.IsCompleted) throw new InvalidOperationException("Phone stopped");
            return done.Task.GetAwaiter().GetResult();
        }

        /// <summary>Runs async code on the main thread and waits until it has finished.</summary>
        public static void Run(Func<Task> func)
        {
            var task = Run<Task>(func);
            if (!((IAsyncResult)task).AsyncWaitHandle.WaitOne(Timeout)) throw new TimeoutException("Task not done in " + Timeout);
            task.GetAwaiter().GetResult();
        }

        /// <summary>Evaluates condition on the main thread until it is true; false on timeout.</summary>
        public static bool WaitFor(Func<bool> condition, TimeSpan? timeout = null)
        {
            var end = DateTime.UtcNow + (timeout ?? Timeout);
            while (!Run(condition))
            {
                if (DateTime.UtcNow > end || Loop.Stopped) return false;
                Thread.Sleep(20);
            }
            return true;
        }

        /// <summary>Waits until the page shown is a T and returns it (else TimeoutException).</summary>
        public static T WaitForPage<T>(TimeSpan? timeout = null) where T : Page
        {
            T page = null;
            if (WaitFor(() => (page = Top() as T) != null, timeout)) return page;
            throw new TimeoutException($"Waited for {typeof(T).Name}, shown: {CurrentPage?.GetType().FullName}; log: {string.Join(" | ", Log.TakeLast(6))}");
        }

        /// <summary>The page seen: the top modal page, else MainPage's (NavigationPage's, Shell's) current page.</summary>
        public static Page CurrentPage => Run(() => Top());

        /// <summary>The back button; false if the app did not handle it (Android would leave the app).</summary>
        public static bool Back() => Run(() =>
        {
            Note("BACK");
            var main = Application.Current?.MainPage;
            var modals = main?.Navigation.ModalStack;
            var page = modals?.Count > 0 ? modals[modals.Count - 1] : main;
            return page != null && page.SendBackButtonPressed();
        });

        /// <summary>Taps a Button, ImageButton, ToolbarItem/MenuItem or view with a TapGestureRecognizer.</summary>
        public static void Click(Element element) => Run(() =>
        {
            if (element is IButtonController button) button.SendClicked();
            else if (element is MenuItem item) ((IMenuItemController)item).Activate();
            else if (element is View view && view.GestureRecognizers.OfType<TapGestureRecognizer>().FirstOrDefault() is { } tap) tap.SendTapped(view);
            else throw new ArgumentException((element?.GetType().Name ?? "null") + " cannot be clicked");
        });

        /// <summary>A ListView's rows, made from its template as its renderer would.</summary>
        public static IReadOnlyList<Cell> Rows(ListView list)
            => Run(() => Enumerable.Range(0, list.TemplatedItems.Count).Select(i => list.TemplatedItems[i]).ToList());

        /// <summary>Taps a ListView's row (ItemTapped, then SelectedItem/ItemSelected).</summary>
        public static void TapRow(ListView list, int index) => Run(() => list.NotifyRowTapped(index, list.TemplatedItems[index]));

        /// <summary>The element with that x:Name on page (default: the page shown).</summary>
        public static T Find<T>(string name, Page page = null) where T : Element => Run(() => (page ?? Top())?.FindByName<T>(name));

        // ---- the platform's part ----

        static void Init()
        {
            if (initialized) return;
            initialized = true;
            Device.PlatformServices = new PlatformServices();
            Device.Info = new PhoneDeviceInfo();
            Device.SetIdiom(TargetIdiom.Phone);
            Device.SetFlags(new List<string>());
            DependencyService.RegisterSingleton<ISystemResourcesProvider>(new SystemResources());
            DependencyService.RegisterSingleton<IDownloader>(new Downloader());
            Xamarin.Essentials.Share.Sheet = Share;
            Xamarin.Essentials.SecureStorage.Folder = () => Path.Combine(DataDir, "keystore");
            // MessagingCenter keeps its subscribers weakly: the subscriber is a static field.
            MessagingCenter.Subscribe<Page, AlertArguments>(subscriber, Page.AlertSignalName, OnAlert);
            MessagingCenter.Subscribe<Page, ActionSheetArguments>(subscriber, Page.ActionSheetSignalName, OnActionSheet);
        }

        // The share sheet (Xamarin.Essentials.Share): notes the file it is handed.
        static Task Share(Xamarin.Essentials.ShareFileRequest request)
        {
            Note($"SHARED {request.Title}: {Path.GetFileName(request.File.FullPath)} ({new FileInfo(request.File.FullPath).Length} bytes)");
            return Task.CompletedTask;
        }

        internal static void Note(string line)
        {
            lock (gate) log.Add(line);
            if (Echo) Console.WriteLine(line);
        }

        internal static void Crash(Exception e, string kind = "CRASH")
        {
            lock (gate) errors.Add(e);
            Note(kind + " " + (kind == "CRASH" ? e.ToString() : e.Message));
        }

        static bool Is(object answer, string button) => button != null && string.Equals(answer?.ToString(), button, StringComparison.OrdinalIgnoreCase);
        static void NoSuchButton(object answer, string title) => Crash(new InvalidOperationException($"answer '{answer}' is no button of '{title}'"), "ERROR");

        static void OnAlert(Page page, AlertArguments a)
        {
            bool result = a.Accept != null;
            if (a.Accept != null && Answers.TryDequeue(out var answer))
            {
                if (answer is bool b) result = b;
                else if (Is(answer, a.Accept) || Is(answer, a.Cancel)) result = Is(answer, a.Accept);
                else NoSuchButton(answer, a.Title);
            }
            Show(new Dialog("ALERT", page, a.Title, a.Message, new[] { a.Accept, a.Cancel }.Where(x => x != null).ToList(), result ? a.Accept : a.Cancel));
            Loop.Enqueue(() => a.SetResult(result));
        }

        static void OnActionSheet(Page page, ActionSheetArguments a)
        {
            var buttons = (a.Buttons ?? new string[0]).Append(a.Destruction).Append(a.Cancel).Where(x => x != null).ToList();
            string result = a.Cancel;
            if (Answers.TryDequeue(out var answer))
            {
                if (answer is bool b) result = b ? buttons[0] : a.Cancel;
                else if (buttons.FirstOrDefault(x => Is(answer, x)) is { } chosen) result = chosen;
                else NoSuchButton(answer, a.Title);
            }
            Show(new Dialog("ACTIONSHEET", page, a.Title, null, buttons, result));
            Loop.Enqueue(() => a.SetResult(result));
        }

        static void Show(Dialog d)
        {
            lock (gate) dialogs.Add(d);
            Note(d.ToString());
        }

        // Pages changed (maybe off the main thread): make the main loop turn over (and Refresh).
        static void Wake(object app)
        {
            if (app == App) Loop.Enqueue(() => { });
        }

        // After each main-loop item, as renderers would: pages that left the screen get Disappearing, those
        // on it (see Shown) IsPlatformEnabled and, if new, Appearing (a no-op if core already sent it).
        internal static void Refresh()
        {
            if (refreshing || App == null || Application.Current != App) return;
            refreshing = true;
            try
            {
                for (int i = 0; i < 10; i++)
                {
                    var old = shown;
                    var now = Shown(create: false);
                    if (now.SequenceEqual(old) && ContentToCreate(now.LastOrDefault()) == null) break;
                    for (int j = old.Count - 1; j >= 0; j--)
                        if (!now.Contains(old[j])) old[j].SendDisappearing();
                    var named = now.Except(old).ToList();
                    named.ForEach(Named);
                    now.ForEach(p => p.IsPlatformEnabled = true);
                    var list = new List<Page>();
                    for (var page = Start(); page != null && !list.Contains(page); page = Next(page, create: true))
                    {
                        list.Add(page);
                        if (!old.Contains(page) && !named.Contains(page)) Named(page);
                        page.IsPlatformEnabled = true;
                        if (!old.Contains(page)) page.SendAppearing();
                    }
                    shown = list;
                }
            }
            finally { refreshing = false; }
        }

        static void Named(Page page)
        {
            if (!(page is NavigationPage)) Note("PAGE " + page.GetType().FullName);
        }

        static Page Top() => Application.Current == null ? null : Shown(create: true).LastOrDefault();

        static List<Page> Shown(bool create)
        {
            var list = new List<Page>();
            for (var page = Start(); page != null && !list.Contains(page); page = Next(page, create)) list.Add(page);
            return list;
        }

        static Page Start()
        {
            var main = Application.Current?.MainPage;
            var modals = main?.Navigation.ModalStack;
            // A Shell presents a modal page as its own current page (and sends it Appearing itself).
            return modals == null || modals.Count == 0 || main is Shell ? main : modals[modals.Count - 1];
        }

        static Page Next(Page page, bool create)
        {
            switch (page)
            {
                case Shell shell:
                    var modals = shell.Navigation.ModalStack;
                    if (modals.Count > 0) return modals[modals.Count - 1];
                    if (create) ContentToCreate(shell)?.GetOrCreateContent();
                    return shell.CurrentPage;
                case FlyoutPage flyout: return flyout.Detail;
                case IPageContainer<Page> container: return container.CurrentPage;
                default: return null;
            }
        }

        // A Shell's current ShellContent whose page is still to be made from its template.
        static IShellContentController ContentToCreate(Page page)
            => page is Shell shell && shell.Navigation.ModalStack.Count == 0
               && shell.CurrentItem?.CurrentItem?.CurrentItem is ShellContent content
               && ((IShellContentController)content).Page == null && content.ContentTemplate != null ? content : null;
    }

    // The main thread: a queue run by a thread of its own, also its SynchronizationContext.
    sealed class MainLoop : SynchronizationContext
    {
        readonly BlockingCollection<Action> queue = new BlockingCollection<Action>();
        public readonly Thread Thread;
        public readonly ManualResetEvent StoppedEvent = new ManualResetEvent(false);
        public volatile bool Stopped;

        public MainLoop()
        {
            Thread = new Thread(Loop) { IsBackground = true, Name = "phone main thread" };
            Thread.Start();
        }

        public bool IsCurrent => Thread.CurrentThread == Thread;

        public void Enqueue(Action action)
        {
            if (!Stopped) try { queue.Add(action); } catch (InvalidOperationException) { }
        }

        public void Stop()
        {
            Stopped = true;
            queue.CompleteAdding();
            StoppedEvent.Set();
        }

        public override void Post(SendOrPostCallback d, object state) => Enqueue(() => d(state));
        public override void Send(SendOrPostCallback d, object state)
        {
            if (IsCurrent) { d(state); return; }
            using var done = new ManualResetEventSlim();
            Enqueue(() => { try { d(state); } finally { done.Set(); } });
            WaitHandle.WaitAny(new[] { done.WaitHandle, StoppedEvent });
        }
        public override SynchronizationContext CreateCopy() => this;

        void Loop()
        {
            SetSynchronizationContext(this);
            foreach (var action in queue.GetConsumingEnumerable())
            {
                if (Stopped) break;
                try { action(); } catch (Exception e) { Phone.Crash(e); }
                try { if (!Stopped) Phone.Refresh(); } catch (Exception e) { Phone.Crash(e); }
            }
        }
    }

    sealed class PlatformServices : IPlatformServices
    {
        static readonly HashSet<Timer> timers = new HashSet<Timer>();
        static readonly HttpClient http = new HttpClient();

        public bool IsInvokeRequired => Phone.Loop?.IsCurrent != true;
        public OSAppTheme RequestedTheme => OSAppTheme.Light;
        public string RuntimePlatform => Device.Android;
        public void BeginInvokeOnMainThread(Action action) => Phone.Loop?.Enqueue(action);
        public Ticker CreateTicker() => new NoAnimationTicker();
        public Assembly[] GetAssemblies() => AppDomain.CurrentDomain.GetAssemblies();
        public string GetHash(string input) => GetMD5Hash(input);
        public string GetMD5Hash(string input) => Convert.ToHexString(MD5.HashData(Encoding.UTF8.GetBytes(input))).ToLowerInvariant();
        public double GetNamedSize(NamedSize size, Type targetElementType, bool useOldSizes)
            => new double[] { 14, 10, 14, 17, 22, 16, 96, 24, 16, 12 }[(int)size];   // Default, Micro, ..., Caption
        public Color GetNamedColor(string name) => Color.Default;
        public Task<Stream> GetStreamAsync(Uri uri, CancellationToken cancellationToken) => http.GetStreamAsync(uri, cancellationToken);
        public IIsolatedStorageFile GetUserStoreForApplication() => new IsolatedStorage(Path.Combine(Phone.DataDir, "isolated"));
        public void OpenUriAction(Uri uri) => Phone.Note("OPENURI " + uri);
        public void QuitApplication() => Phone.Note("QUIT");
        public SizeRequest GetNativeSize(VisualElement view, double widthConstraint, double heightConstraint) => new SizeRequest(new Size(100, 40));

        public void StartTimer(TimeSpan interval, Func<bool> callback)
        {
            var loop = Phone.Loop;
            Timer timer = null;
            timer = new Timer(_ => loop.Enqueue(() =>
            {
                bool again = false;
                try { again = callback(); }
                finally
                {
                    if (again && !loop.Stopped) timer.Change(interval, System.Threading.Timeout.InfiniteTimeSpan);
                    else lock (timers) { timers.Remove(timer); timer.Dispose(); }
                }
            }));
            lock (timers) timers.Add(timer);
            timer.Change(interval, System.Threading.Timeout.InfiniteTimeSpan);
        }
    }

    // Animations end at once: Xamarin.Forms finishes them when the ticker is not SystemEnabled.
    sealed class NoAnimationTicker : Ticker
    {
        public override bool SystemEnabled => false;
        protected override void EnableTimer() => Phone.Loop?.Enqueue(SendFinish);
        protected override void DisableTimer() { }
    }

    sealed class PhoneDeviceInfo : Xamarin.Forms.Internals.DeviceInfo
    {
        public override Size PixelScreenSize => new Size(1080, 1920);
        public override Size ScaledScreenSize => new Size(360, 640);
        public override double ScalingFactor => 3;
    }

    sealed class SystemResources : ISystemResourcesProvider
    {
        public IResourceDictionary GetSystemResources() => new ResourceDictionary();
    }

    sealed class IsolatedStorage : IIsolatedStorageFile
    {
        readonly string root;
        public IsolatedStorage(string root) { this.root = root; Directory.CreateDirectory(root); }
        string Full(string path) => Path.Combine(root, path.TrimStart('/', '\\'));
        public Task CreateDirectoryAsync(string path) { Directory.CreateDirectory(Full(path)); return Task.CompletedTask; }
        public Task<bool> GetDirectoryExistsAsync(string path) => Task.FromResult(Directory.Exists(Full(path)));
        public Task<bool> GetFileExistsAsync(string path) => Task.FromResult(File.Exists(Full(path)));
        public Task<DateTimeOffset> GetLastWriteTimeAsync(string path) => Task.FromResult(new DateTimeOffset(File.GetLastWriteTimeUtc(Full(path))));
        public Task<Stream> OpenFileAsync(string path, FileMode mode, FileAccess access) => OpenFileAsync(path, mode, access, FileShare.Read);
        public Task<Stream> OpenFileAsync(string path, FileMode mode, FileAccess access, FileShare share)
            => Task.FromResult<Stream>(new FileStream(Full(path), mode, access, share));
    }

    // The platform's part of saving PDFs (ShoppingApp.Controls.IDownloader), in Phone.FilesDir.
    sealed class Downloader : IDownloader
    {
        public bool DownloadFile(byte[] bytes, string pdfName)
        {
            try
            {
                Directory.CreateDirectory(Phone.FilesDir);
                File.WriteAllBytes(Path.Combine(Phone.FilesDir, Path.GetFileName(pdfName)), bytes);
                Phone.Note("SAVED " + pdfName);
                return true;
            }
            catch (Exception e) { Phone.Note($"NOT SAVED {pdfName}: {e.Message}"); return false; }
        }

        // The folder, no trailing separator: the app looks for Ruta + "/" + name.
        public void GetRuta(string pdfName)
        {
            Directory.CreateDirectory(Phone.FilesDir);
            if (AllArticulos.objSelectCatPDFyes) AllArticulos.objSelectCatPDFRuta = Phone.FilesDir;
            else AllArticulos.objSelectFacRuta = Phone.FilesDir;
        }
    }
}
