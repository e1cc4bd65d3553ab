// Stand-ins for CommunityToolkit.Maui: its registration and Toast, whose text is recorded.
using Stubs;

namespace CommunityToolkit.Maui
{
    public static class AppBuilderExtensions
    {
        public static MauiAppBuilder UseMauiCommunityToolkit(this MauiAppBuilder builder) => builder;
    }
}

namespace CommunityToolkit.Maui.Core
{
    public enum ToastDuration { Short, Long }

    public interface IToast
    {
        Task Show(CancellationToken token = default);
    }
}

namespace CommunityToolkit.Maui.Alerts
{
    public class Toast(string text) : Core.IToast
    {
        /// <summary>
        /// Duration and text size are ignored, and Show records the text instead of displaying it.
        /// </summary>
        public static Core.IToast Make(string message, Core.ToastDuration duration = Core.ToastDuration.Short, double textSize = 14) => new Toast(message);

        public Task Show(CancellationToken token = default)
        {
            Recorded.Add("toast", text);
            return Task.CompletedTask;
        }
    }
}
