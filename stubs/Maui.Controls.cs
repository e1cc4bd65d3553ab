// Stand-ins for the members of Microsoft.Maui.Controls (and the Microsoft.Maui core types beside them) that the
// shared code calls. Views keep their values; the host (Host.cs) plays Android's part through their handlers.
// Alerts are recorded.
using Microsoft.Extensions.DependencyInjection;
using Stubs;

namespace Microsoft.Maui
{
    public interface IApplication { }

    public interface IWindow { }

    public interface IWindowHandler
    {
        Android.App.Activity PlatformView { get; }
    }

    public interface IViewHandler
    {
        object? PlatformView { get; }

        /// <summary>
        /// These default bodies ignore the call in this stub; MAUI's handlers apply a property
        /// change, or run a command, on the platform view.
        /// </summary>
        void UpdateValue(string property) { }

        void Invoke(string command, object? args = null) { }
    }

    public enum WebNavigationEvent { Back = 1, Forward, NewPage, Refresh }

    public enum WebNavigationResult { Success = 1, Cancel, Timeout, Failure }

    public class EvaluateJavaScriptAsyncRequest(string script) : TaskCompletionSource<string?>
    {
        public string Script { get; } = script;
    }

    public class PropertyMapper<TVirtualView, TViewHandler> : Dictionary<string, Action<TViewHandler, TVirtualView>> { }

    public static class PropertyMapperExtensions
    {
        public static void AppendToMapping<TVirtualView, TViewHandler>(this PropertyMapper<TVirtualView, TViewHandler> propertyMapper,
            string key, Action<TViewHandler, TVirtualView> method) =>
            propertyMapper[key] = propertyMapper.TryGetValue(key, out var previous) ? previous + method : method;
    }
}

namespace Microsoft.Maui.Handlers
{
    public class WindowHandler
    {
        public static PropertyMapper<IWindow, IWindowHandler> Mapper { get; } = new();
    }
}

namespace Microsoft.Maui.Hosting
{
    public class MauiAppBuilder
    {
        public IServiceCollection Services { get; } = new ServiceCollection();

        public MauiApp Build() => new(Services.BuildServiceProvider());
    }

    public class MauiApp(IServiceProvider services)
    {
        public IServiceProvider Services { get; } = services;

        public static MauiAppBuilder CreateBuilder() => new();
    }
}

namespace Microsoft.Maui.Controls.Hosting
{
    public static class AppHostBuilderExtensions
    {
        public static MauiAppBuilder UseMauiApp<TApp>(this MauiAppBuilder builder) where TApp : class, IApplication
        {
            builder.Services.AddSingleton<IApplication, TApp>();
            return builder;
        }
    }
}

namespace Microsoft.Maui.Controls.PlatformConfiguration.AndroidSpecific
{
    public enum WindowSoftInputModeAdjust { Pan, Resize, Unspecified }

    public static class Application
    {
        public static void SetWindowSoftInputModeAdjust(BindableObject element, WindowSoftInputModeAdjust value) =>
            ((Controls.Application)element).WindowSoftInputModeAdjust = value;
    }
}

namespace Microsoft.Maui.Controls
{
    public class BindableObject { }

    public class Element : BindableObject
    {
        IViewHandler? handler;

        public IViewHandler? Handler
        {
            get => handler;
            set { handler = value; OnHandlerChanged(); }
        }

        protected virtual void OnHandlerChanged() { }
    }

    public class Application : Element, IApplication
    {
        public Application() => Current = this;

        public static Application? Current { get; set; }

        public Page? MainPage { get; set; }

        public ResourceDictionary Resources { get; set; } = new();

        internal PlatformConfiguration.AndroidSpecific.WindowSoftInputModeAdjust WindowSoftInputModeAdjust { get; set; }
    }

    public class ResourceDictionary : Dictionary<string, object> { }

    public class VisualElement : Element
    {
        public bool IsVisible { get; set; } = true;

        public bool IsLoaded { get; private set; }

        public Color? BackgroundColor { get; set; }

        public event EventHandler? Loaded;

        internal void SendLoaded()
        {
            IsLoaded = true;
            Loaded?.Invoke(this, EventArgs.Empty);
        }
    }

    public class View : VisualElement { }

    public class Page : VisualElement
    {
        public string? Title { get; set; }

        public INavigation Navigation { get; internal set; } = null!;

        /// <summary>
        /// Records the alert and completes at once in this stub, unlike MAUI, which shows a dialog
        /// and completes only when the user dismisses it.
        /// </summary>
        public Task DisplayAlert(string title, string message, string cancel)
        {
            Recorded.Add("alert", $"{title} | {message} | {cancel}");
            return Task.CompletedTask;
        }

        public bool SendBackButtonPressed() => OnBackButtonPressed();

        protected virtual bool OnBackButtonPressed() => false;
    }

    public class ContentPage : Page
    {
        public View? Content { get; set; }
    }

    public interface INavigation
    {
        IReadOnlyList<Page> ModalStack { get; }

        Task<Page?> PopAsync();

        Task PushAsync(Page page);

        void RemovePage(Page page);
    }

    public class NavigationPage : Page, INavigation
    {
        readonly List<Page> stack = [];

        public NavigationPage(Page root) => PushAsync(root);

        public Page CurrentPage => stack[^1];

        /// <summary>
        /// Always empty in this stub, unlike MAUI, where it lists the pages pushed modally.
        /// </summary>
        public IReadOnlyList<Page> ModalStack => [];

        /// <summary>
        /// Ignored in this stub; MAUI hides or shows the page's navigation bar.
        /// </summary>
        public static void SetHasNavigationBar(BindableObject page, bool value) { }

        public Task PushAsync(Page page)
        {
            page.Navigation = this;
            stack.Add(page);
            return Task.CompletedTask;
        }

        /// <summary>
        /// Removes the top page even when it is the root in this stub; MAUI's NavigationPage leaves
        /// its root page in place.
        /// </summary>
        public Task<Page?> PopAsync()
        {
            var page = stack[^1];
            stack.Remove(page);
            return Task.FromResult<Page?>(page);
        }

        public void RemovePage(Page page) => stack.Remove(page);
    }

    public class WebViewSource { public static implicit operator WebViewSource(string url) => new UrlWebViewSource { Url = url }; }

    public class UrlWebViewSource : WebViewSource
    {
        public string? Url { get; set; }
    }

    public class WebNavigationEventArgs(WebNavigationEvent navigationEvent, WebViewSource source, string url) : EventArgs
    {
        public WebNavigationEvent NavigationEvent { get; } = navigationEvent;
        public WebViewSource Source { get; } = source;
        public string Url { get; } = url;
    }

    public class WebNavigatingEventArgs(WebNavigationEvent navigationEvent, WebViewSource source, string url)
        : WebNavigationEventArgs(navigationEvent, source, url)
    {
        public bool Cancel { get; set; }
    }

    public class WebNavigatedEventArgs(WebNavigationEvent navigationEvent, WebViewSource source, string url, WebNavigationResult result)
        : WebNavigationEventArgs(navigationEvent, source, url)
    {
        public WebNavigationResult Result { get; } = result;
    }

    public class WebView : View
    {
        WebViewSource? source;

        public WebViewSource? Source
        {
            get => source;
            set { source = value; Handler?.UpdateValue(nameof(Source)); }
        }

        public bool CanGoBack { get; internal set; }

        public event EventHandler<WebNavigatingEventArgs>? Navigating;

        public event EventHandler<WebNavigatedEventArgs>? Navigated;

        public void GoBack() => Handler?.Invoke(nameof(GoBack));

        public async Task<string?> EvaluateJavaScriptAsync(string script)
        {
            var request = new EvaluateJavaScriptAsyncRequest(script);
            Handler!.Invoke(nameof(EvaluateJavaScriptAsync), request);
            return await request.Task;
        }

        internal void SendNavigating(WebNavigatingEventArgs args) => Navigating?.Invoke(this, args);

        internal void SendNavigated(WebNavigatedEventArgs args) => Navigated?.Invoke(this, args);
    }

    public class Label : View
    {
        public string? Text { get; set; }
    }

    public class Button : View
    {
        public string? Text { get; set; }

        public event EventHandler? Clicked;

        internal void SendClicked() => Clicked?.Invoke(this, EventArgs.Empty);
    }

    public class ActivityIndicator : View
    {
        public bool IsRunning { get; set; }
    }

    public class ImageSource { public static implicit operator ImageSource(string file) => new FileImageSource { File = file }; }

    public class FileImageSource : ImageSource
    {
        public string? File { get; set; }
    }

    public class Image : View
    {
        public ImageSource? Source { get; set; }
    }

    public class StackLayout : View
    {
        public List<View> Children { get; } = [];
    }
}
