// Stand-ins for the device services of MAUI Essentials that the shared code calls: they keep values
// (Preferences, SecureStorage, the cache folder as a real folder, granted permissions) and record what the app asked
// (launches, shares, permission requests, values stored). The connection, the device's facts and the screen capture
// are the host's: the host sets them, and the capture is a blank image.
using Stubs;

namespace Microsoft.Maui.Storage
{
    public static class Preferences
    {
        /// <summary>
        /// Values live only in this static dictionary, so they are lost when the process ends,
        /// unlike the real Preferences, which persist on the device.
        /// </summary>
        static readonly Dictionary<string, string?> values = [];

        public static string? Get(string key, string? defaultValue)
        {
            lock (values)
                return values.TryGetValue(key, out var value) ? value : defaultValue;
        }

        public static void Set(string key, string? value)
        {
            lock (values)
                values[key] = value;
            Recorded.Add("stored", $"{key}={value}");
        }
    }

    public interface ISecureStorage
    {
        Task<string?> GetAsync(string key);

        Task SetAsync(string key, string value);
    }

    public static class SecureStorage
    {
        public static ISecureStorage Default { get; } = new DeviceSecureStorage();

        public static Task<string?> GetAsync(string key) => Default.GetAsync(key);

        public static Task SetAsync(string key, string value) => Default.SetAsync(key, value);

        class DeviceSecureStorage : ISecureStorage
        {
            /// <summary>
            /// Plain in-memory values, neither encrypted nor kept across runs, unlike the real
            /// SecureStorage.
            /// </summary>
            readonly Dictionary<string, string> values = [];

            public Task<string?> GetAsync(string key)
            {
                lock (values)
                    return Task.FromResult(values.TryGetValue(key, out var value) ? value : null);
            }

            public Task SetAsync(string key, string value)
            {
                lock (values)
                    values[key] = value;
                Recorded.Add("stored", $"{key}={value} (secure)");
                return Task.CompletedTask;
            }
        }
    }

    public static class FileSystem
    {
        /// <summary>
        /// A fixed folder under the system temp path, created on first use, rather than the app's
        /// own cache folder.
        /// </summary>
        public static string CacheDirectory { get; } = Directory.CreateDirectory(Path.Combine(Path.GetTempPath(), "hamyar-cache")).FullName;
    }

    public class ReadOnlyFile(string fullPath)
    {
        public string FullPath { get; } = fullPath;
    }
}

namespace Microsoft.Maui.ApplicationModel
{
    public static class Platform
    {
        public static Android.App.Activity? CurrentActivity { get; set; }
    }

    public static class AppInfo
    {
        public static string PackageName => "com.altarix.hamyar";
        public static string VersionString => "4.0.0";
        public static string BuildString => "4";
    }

    public class OpenFileRequest
    {
        public ReadOnlyFile? File { get; set; }
    }

    public static class Launcher
    {
        public static Task<bool> OpenAsync(string uri) => OpenAsync(new Uri(uri));

        /// <summary>
        /// Only records the URI and always answers true, whereas the real Launcher opens it in
        /// another app.
        /// </summary>
        public static Task<bool> OpenAsync(Uri uri)
        {
            Recorded.Add("launch", uri.OriginalString);
            return Task.FromResult(true);
        }

        public static Task<bool> OpenAsync(OpenFileRequest request)
        {
            Recorded.Add("launch", $"file {request.File!.FullPath}");
            return Task.FromResult(true);
        }
    }

    public enum PermissionStatus { Unknown, Denied, Disabled, Granted, Restricted, Limited }

    public static class Permissions
    {
        static readonly HashSet<Type> granted = [];

        public abstract class BasePermission { }
        public class Camera : BasePermission { }
        public class StorageWrite : BasePermission { }
        public class LocationWhenInUse : BasePermission { }
        public class Microphone : BasePermission { }

        public static Task<PermissionStatus> CheckStatusAsync<TPermission>() where TPermission : BasePermission, new()
        {
            lock (granted)
                return Task.FromResult(granted.Contains(typeof(TPermission)) ? PermissionStatus.Granted : PermissionStatus.Denied);
        }

        /// <summary>Asks the user, who allows it</summary>
        public static Task<PermissionStatus> RequestAsync<TPermission>() where TPermission : BasePermission, new()
        {
            // Grants every permission at once without a prompt, and the grant is kept, so later
            // CheckStatusAsync calls give Granted.
            Recorded.Add("permission", typeof(TPermission).Name);
            lock (granted)
                granted.Add(typeof(TPermission));
            return Task.FromResult(PermissionStatus.Granted);
        }
    }
}

namespace Microsoft.Maui.ApplicationModel.DataTransfer
{
    public class ShareTextRequest
    {
        public string? Title { get; set; }
        public string? Text { get; set; }
    }

    public class ShareFile(string fullPath)
    {
        public string FullPath { get; } = fullPath;
    }

    public class ShareFileRequest
    {
        public string? Title { get; set; }
        public ShareFile? File { get; set; }
        public Rect PresentationSourceBounds { get; set; }
    }

    public static class Share
    {
        /// <summary>
        /// Only records the request and shows no share sheet, unlike the real Share.
        /// </summary>
        public static Task RequestAsync(ShareTextRequest request)
        {
            Recorded.Add("share", $"{request.Title} | {request.Text}");
            return Task.CompletedTask;
        }

        public static Task RequestAsync(ShareFileRequest request)
        {
            Recorded.Add("share", $"{request.Title} | file {request.File!.FullPath}");
            return Task.CompletedTask;
        }
    }
}

namespace Microsoft.Maui.Networking
{
    public enum NetworkAccess { Unknown, None, Local, ConstrainedInternet, Internet }

    public class ConnectivityChangedEventArgs : EventArgs { }

    public static class Connectivity
    {
        static NetworkAccess networkAccess = NetworkAccess.Internet;

        /// <summary>Set by the host: the connection changes</summary>
        public static NetworkAccess NetworkAccess
        {
            get => networkAccess;
            internal set
            {
                networkAccess = value;
                ConnectivityChanged?.Invoke(null, new ConnectivityChangedEventArgs());
            }
        }

        public static event EventHandler<ConnectivityChangedEventArgs>? ConnectivityChanged;

        /// <summary>A new process: nobody listens yet</summary>
        internal static void Forget() => ConnectivityChanged = null;
    }
}

namespace Microsoft.Maui.Devices
{
    public readonly record struct DevicePlatform(string Name)
    {
        public static DevicePlatform Android { get; } = new("Android");
        public static DevicePlatform iOS { get; } = new("iOS");
        public override string ToString() => Name;
    }

    public readonly record struct DeviceIdiom(string Name)
    {
        public static DeviceIdiom Phone { get; } = new("Phone");
        public static DeviceIdiom Tablet { get; } = new("Tablet");
        public override string ToString() => Name;
    }

    public enum DeviceType { Unknown, Physical, Virtual }

    public static class DeviceInfo
    {
        /// <summary>
        /// Fixed values whatever the host is, unlike the real DeviceInfo, which reads them from the
        /// device.
        /// </summary>
        public static string Model => "stand-in";
        public static string Manufacturer => "stand-in";
        public static Version Version => new(14, 0);
        public static string VersionString => "14";
        public static DevicePlatform Platform => DevicePlatform.Android;
        public static DeviceIdiom Idiom => DeviceIdiom.Phone;
        public static DeviceType DeviceType => DeviceType.Virtual;
    }

    public readonly record struct DisplayInfo(double Width, double Height);

    public static class DeviceDisplay
    {
        public static DisplayInfo MainDisplayInfo => new(1080, 2400);
    }
}

namespace Microsoft.Maui.Media
{
    public enum ScreenshotFormat { Png, Jpeg }

    public interface IScreenshotResult
    {
        Task<Stream> OpenReadAsync(ScreenshotFormat format = ScreenshotFormat.Png, int quality = 100);
    }

    public static class Screenshot
    {
        public static Task<IScreenshotResult?> CaptureAsync() => Task.FromResult<IScreenshotResult?>(new BlankScreen());

        /// <summary>A blank 1x1 image: there is no screen to capture here</summary>
        class BlankScreen : IScreenshotResult
        {
            /// <summary>
            /// Format and quality are ignored, so the same PNG bytes come back even when Jpeg is
            /// asked for.
            /// </summary>
            public Task<Stream> OpenReadAsync(ScreenshotFormat format = ScreenshotFormat.Png, int quality = 100) =>
                Task.FromResult<Stream>(new MemoryStream(Convert.FromBase64String(
                    "iVBORw0KGgoAAAANSUhEUgAAAAEAAAABCAYAAAAfFcSJAAAADUlEQVR4nGNgYGD4DwABBAEAcCBlCwAAAABJRU5ErkJggg==")));
        }
    }
}
