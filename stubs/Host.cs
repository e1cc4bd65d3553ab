// The example host: the program's start here. It does what Android, MAUI, the user and the site do, and no more:
// starts the API stand-in, creates the app through MauiProgram.CreateMauiApp() as MAUI does, attaches its pages,
// plays the Android web view (navigations, history, the page's cookie), then reads one command a line and prints
// what the app did. `dotnet run --project stubs [offline]`
using CommunityToolkit.Mvvm.Messaging;
using hamyar;
using hamyar.Helpers;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Maui.Handlers;
using Plugin.Firebase.CloudMessaging;

namespace Stubs;

public sealed class Host
{
    readonly UiThread ui = new();
    readonly Android.App.Activity activity = new();
    NavigationPage? navigation;
    AndroidWebView? webView;
    Page? shownPage;
    string? shownSource;

    public static void Main(string[] args)
    {
        var host = new Host(online: !args.Contains("offline"));
        host.Print(host.Started);
        while (Console.ReadLine() is string line)
            if (!string.IsNullOrWhiteSpace(line))
                host.Print(host.Do(line));
    }

    /// <summary>What the start printed</summary>
    public List<string> Started { get; }

    public Host(bool online = true)
    {
        WeakReferenceMessenger.Default.Reset();
        Connectivity.Forget();
        Preferences.Set("hs-api-url", ApiServer.Address + "v1/");
        Preferences.Set("hs-site-url", ApiServer.Address);
        Connectivity.NetworkAccess = online ? NetworkAccess.Internet : NetworkAccess.None;
        Platform.CurrentActivity = activity;
        Recorded.Take();
        App app = null!;
        Started = Run(() =>
        {
            app = (App)MauiProgram.CreateMauiApp().Services.GetRequiredService<IApplication>();
            var window = new ActivityWindow(activity);
            foreach (var map in WindowHandler.Mapper.Values)
                map(window, window);
            navigation = (NavigationPage)app.MainPage!;
        });
        Started.Insert(1, $"android: window SoftInputMode={activity.Window.SoftInputMode} WindowSoftInputModeAdjust={app.WindowSoftInputModeAdjust}");
        if (webView != null)
            Started.Insert(2, $"android: web view {Describe(webView.PlatformView.Settings)} {Describe(Android.Webkit.CookieManager.Instance!)}");
    }

    /// <summary>Carries out one command; returns what the app did</summary>
    public List<string> Do(string command)
    {
        var words = command.Trim().Split(' ', 2);
        var argument = words.Length > 1 ? words[1].Trim() : null;
        return Run(() =>
        {
            switch (words[0])
            {
                case "open": webView!.Load(argument!, WebNavigationEvent.NewPage); break;
                case "reload": webView!.Load(argument ?? webView.Current!, WebNavigationEvent.Refresh); break;
                case "cookie": webView!.Cookie = argument ?? ""; break;
                case "back":
                    if (!navigation!.CurrentPage.SendBackButtonPressed())
                        Recorded.Add("back", "the app closes");
                    break;
                case "link": Utilities.Notify(Events.DeepLink, new Uri(argument!)); break;
                case "sms": Utilities.Notify(Events.SmsRecieved, argument!); break;
                case "push":
                    CrossFirebaseCloudMessaging.Token = argument;
                    Utilities.Notify(Events.UpdatePush, argument!);
                    break;
                case "online": Connectivity.NetworkAccess = NetworkAccess.Internet; break;
                case "offline": Connectivity.NetworkAccess = NetworkAccess.None; break;
                case "retry": Find<Button>((navigation!.CurrentPage as ContentPage)?.Content)?.SendClicked(); break;
                case "send":
                    var message = argument!.Split(' ', 2);
                    var text = message.ElementAtOrDefault(1) ?? "";
                    if (message[0] == Events.DeepLink)
                        Utilities.Notify(message[0], new Uri(text));
                    else
                        Utilities.Notify(message[0], text);
                    break;
                default: Recorded.Add("unknown command", command); break;
            }
        });
    }

    /// <summary>Runs an action on the UI thread, waits until the app's background work is done, and lists what it did</summary>
    List<string> Run(Action action)
    {
        ui.Run(action);
        var lines = new List<string>();
        if (navigation != null && navigation.CurrentPage != shownPage)
        {
            shownPage = navigation.CurrentPage;
            lines.Add($"page: {shownPage.GetType().Name}");
            ui.Run(() => Attach(shownPage));
        }
        if (webView != null && webView.SourceUrl != shownSource)
            lines.Add($"source: {shownSource = webView.SourceUrl}");
        lines.AddRange(Recorded.Take());
        return lines;
    }

    /// <summary>What MAUI does when a page is shown: handlers, Loaded, and the web view loads its source</summary>
    void Attach(Page page)
    {
        var content = (page as ContentPage)?.Content;
        webView = content is WebView view ? new AndroidWebView(view) : null;
        if (content != null)
            content.Handler = (IViewHandler?)webView ?? new PlatformHandler();
        page.Handler = new PlatformHandler();
        page.SendLoaded();
        content?.SendLoaded();
        webView?.UpdateValue(nameof(WebView.Source));
    }

    static T? Find<T>(View? view) where T : View => view switch
    {
        T found => found,
        StackLayout layout => layout.Children.Select(Find<T>).FirstOrDefault(found => found != null),
        _ => null,
    };

    static string Describe(object settings) =>
        string.Join(" ", settings.GetType().GetProperties(System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.Public).Select(p => $"{p.Name}={p.GetValue(settings)}"));

    void Print(List<string> lines) => lines.ForEach(Console.WriteLine);

    class PlatformHandler : IViewHandler
    {
        public object? PlatformView => null;
    }

    class ActivityWindow(Android.App.Activity activity) : IWindowHandler, IWindow
    {
        public Android.App.Activity PlatformView => activity;
    }

    /// <summary>Android's web view as MAUI drives it: a navigation raises Navigating, which the app may cancel;
    /// a completed one raises Navigated and goes into the history. A cancelled reload still reports Navigated
    /// with Cancel, as MauiWebViewClient does for a page that started loading.</summary>
    class AndroidWebView(WebView view) : IViewHandler
    {
        readonly List<string> history = [];

        public WebView View { get; } = view;
        public Android.Webkit.WebView PlatformView { get; } = new();
        object? IViewHandler.PlatformView => PlatformView;
        public string? Current => history.LastOrDefault();
        public string? SourceUrl => (View.Source as UrlWebViewSource)?.Url;

        /// <summary>What the site's document.cookie holds</summary>
        public string Cookie { get; set; } = "";

        public void UpdateValue(string property)
        {
            if (property == nameof(WebView.Source) && SourceUrl != null)
                Load(SourceUrl, WebNavigationEvent.NewPage);
        }

        public void Invoke(string command, object? args = null)
        {
            if (command == nameof(WebView.GoBack) && history.Count > 1)
            {
                history.RemoveAt(history.Count - 1);
                var url = history[^1];
                history.RemoveAt(history.Count - 1);
                Load(url, WebNavigationEvent.Back);
            }
            else if (args is EvaluateJavaScriptAsyncRequest request)
            {
                Recorded.Add("script", request.Script.ReplaceLineEndings(" "));
                request.SetResult(request.Script == "document.cookie" ? Cookie : null);
            }
        }

        public void Load(string url, WebNavigationEvent navigationEvent)
        {
            var navigating = new WebNavigatingEventArgs(navigationEvent, new UrlWebViewSource { Url = url }, url);
            View.SendNavigating(navigating);
            if (navigating.Cancel)
            {
                // a link is stopped before it loads; a reload has started, and reports that it was cancelled
                if (navigationEvent == WebNavigationEvent.Refresh)
                    View.SendNavigated(new WebNavigatedEventArgs(navigationEvent, navigating.Source, url, WebNavigationResult.Cancel));
                return;
            }
            if (history.Count > 0 && (navigationEvent == WebNavigationEvent.Refresh || Current == url))
                history.RemoveAt(history.Count - 1);
            history.Add(url);
            View.CanGoBack = history.Count > 1;
            View.SendNavigated(new WebNavigatedEventArgs(navigationEvent, navigating.Source, url, WebNavigationResult.Success));
        }
    }

    /// <summary>The app's main thread: runs what is posted to it, and tells when the app's work is done</summary>
    class UiThread : SynchronizationContext
    {
        /// <summary>Flows with the app's work, so that the threads running it can be counted</summary>
        static readonly AsyncLocal<UiThread?> appWork = new(change =>
        {
            if (!change.ThreadContextChanged)
                return;
            if (change.CurrentValue != null)
                Interlocked.Increment(ref change.CurrentValue.running);
            if (change.PreviousValue != null)
                Interlocked.Decrement(ref change.PreviousValue.running);
        });

        static readonly Waits waits = new();

        readonly System.Collections.Concurrent.BlockingCollection<Action> queue = [];
        int operations, running, waiting;

        public override void Post(SendOrPostCallback callback, object? state) => queue.Add(() => callback(state));

        public override void Send(SendOrPostCallback callback, object? state) => callback(state);

        public override void OperationStarted() => Interlocked.Increment(ref operations);

        public override void OperationCompleted() => Interlocked.Decrement(ref operations);

        /// <summary>Runs the action here, then what follows from it until nothing has happened for a while</summary>
        public void Run(Action action)
        {
            var previous = Current;
            SetSynchronizationContext(this);
            appWork.Value = this;
            try
            {
                action();
                var quiet = 0;
                var deadline = DateTime.UtcNow.AddSeconds(10);
                while (quiet < 4 && DateTime.UtcNow < deadline)
                {
                    if (queue.TryTake(out var work, 25))
                    {
                        work();
                        quiet = 0;
                        continue;
                    }
                    var busy = operations > 0 || running > 0 || waiting > 0 || ThreadPool.PendingWorkItemCount > 0;
                    quiet = busy ? 0 : quiet + 1;
                }
            }
            finally
            {
                appWork.Value = null;
                SetSynchronizationContext(previous);
            }
        }

        /// <summary>Counts the app's delays and HTTP requests under way, as the runtime's own events tell of them</summary>
        class Waits : System.Diagnostics.Tracing.EventListener
        {
            static readonly System.Collections.Concurrent.ConcurrentDictionary<int, UiThread> delays = new();

            protected override void OnEventSourceCreated(System.Diagnostics.Tracing.EventSource source)
            {
                if (source.Name == "System.Threading.Tasks.TplEventSource") // AsyncCausalityOperation: Task.Delay
                    EnableEvents(source, System.Diagnostics.Tracing.EventLevel.Informational, (System.Diagnostics.Tracing.EventKeywords)8);
                else if (source.Name == "System.Net.Http")
                    EnableEvents(source, System.Diagnostics.Tracing.EventLevel.Informational);
            }

            protected override void OnEventWritten(System.Diagnostics.Tracing.EventWrittenEventArgs e)
            {
                if (e.EventName == "TraceOperationBegin" && e.Payload![1] as string == "Task.Delay" && appWork.Value is UiThread ui)
                {
                    delays[(int)e.Payload[0]!] = ui;
                    Interlocked.Increment(ref ui.waiting);
                }
                else if (e.EventName == "TraceOperationEnd" && delays.TryRemove((int)e.Payload![0]!, out var delayed))
                    Interlocked.Decrement(ref delayed.waiting);
                else if (e.EventName == "RequestStart" && appWork.Value is UiThread requesting)
                    Interlocked.Increment(ref requesting.waiting);
                else if (e.EventName == "RequestStop" && appWork.Value is UiThread answered)
                    Interlocked.Decrement(ref answered.waiting);
            }
        }
    }
}
