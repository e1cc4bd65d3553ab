// Stand-ins for the few Android and Google Play services types that the shared code calls
// (the web view's settings, the cookie manager, the activity's window, the SMS retriever).
// They keep what the app set, so that the example host can print it.
namespace Android.Runtime
{
    [AttributeUsage(AttributeTargets.All)]
    public sealed class PreserveAttribute : Attribute
    {
        public bool AllMembers;
    }
}

namespace Android.Content
{
    public class Context
    {
        /// <summary>
        /// A fixed temp folder in this stub; on Android, FilesDir is the app's private files
        /// directory.
        /// </summary>
        public Java.IO.File? FilesDir { get; } = new(Path.Combine(Path.GetTempPath(), "hamyar-files"));
    }
}

namespace Java.IO
{
    public class File(string path)
    {
        public string Path { get; } = path;
    }
}

namespace Android.App
{
    public class Activity : Android.Content.Context
    {
        public Android.Views.Window Window { get; } = new();
    }
}

namespace Android.Views
{
    public enum SoftInput { AdjustUnspecified = 0, AdjustResize = 16, AdjustPan = 32 }

    public class Window
    {
        public SoftInput SoftInputMode { get; private set; }

        public void SetSoftInputMode(SoftInput mode) => SoftInputMode = mode;
    }
}

namespace Android.Webkit
{
    public enum CacheModes { Default = -1, NoCache = 2 }

    public class WebView : Android.Content.Context
    {
        public WebSettings Settings { get; } = new();

        public Android.Content.Context? Context => this;

        /// <summary>
        /// Empty in this stub, unlike Android, which clears the cache and, when asked, its disk
        /// files.
        /// </summary>
        public void ClearCache(bool includeDiskFiles) { }

        public void ClearHistory() { }
    }

    public class WebSettings
    {
        public bool SupportMultipleWindows { get; private set; }
        public bool JavaScriptCanOpenWindowsAutomatically { get; set; }
        public bool MediaPlaybackRequiresUserGesture { get; set; } = true;
        public bool AllowFileAccessFromFileURLs { get; set; }
        public bool AllowFileAccess { get; set; }
        public bool GeolocationEnabled { get; private set; }
        public string? GeolocationDatabasePath { get; private set; }
        public bool JavaScriptEnabled { get; set; }
        public bool DomStorageEnabled { get; set; }
        public bool SupportZoom { get; private set; } = true;
        public CacheModes CacheMode { get; set; } = CacheModes.Default;

        public void SetSupportMultipleWindows(bool support) => SupportMultipleWindows = support;
        public void SetGeolocationEnabled(bool flag) => GeolocationEnabled = flag;
        public void SetGeolocationDatabasePath(string? databasePath) => GeolocationDatabasePath = databasePath;
        public void SetSupportZoom(bool support) => SupportZoom = support;
    }

    public class CookieManager
    {
        public static CookieManager? Instance { get; } = new();

        public bool AcceptCookie { get; private set; }
        public bool AcceptThirdPartyCookies { get; private set; }

        public void SetAcceptCookie(bool accept) => AcceptCookie = accept;

        public void SetAcceptThirdPartyCookies(WebView? webview, bool accept) => AcceptThirdPartyCookies = accept;
    }
}

namespace Android.Gms.Tasks
{
    public class Task { }
}

namespace Android.Gms.Auth.Api.Phone
{
    public class SmsRetrieverClient
    {
        public Android.Gms.Tasks.Task StartSmsRetriever()
        {
            // Only records the start in this stub; Google Play services begins listening for the
            // app's SMS.
            Stubs.Recorded.Add("sms", "retriever started");
            return new();
        }
    }

    public static class SmsRetriever
    {
        public static SmsRetrieverClient GetClient(Android.App.Activity activity) =>
            activity == null ? throw new ArgumentNullException(nameof(activity)) : new();
    }
}
