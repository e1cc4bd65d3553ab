using Plugin.Firebase.Analytics;

namespace hamyar.Helpers;

/// <summary>
/// Analytics events on Firebase. Callers log from catch blocks and background tasks, so nothing here throws.
/// </summary>
public static class EventHelper
{
    public static async void Init()
    {
        try
        {
            CrossFirebaseAnalytics.Current.SetUserId(await App.CheckInstallId());
        }
        catch { }
    }

    public static void LogEvent(string eventName)
    {
        LogEvent(eventName, new Dictionary<string, object>());
    }

    public static void LogEvent(string eventName, string key, string? value)
    {
        LogEvent(eventName, new Dictionary<string, object> { [key] = value ?? "" });
    }

    public static void LogEvent(string eventName, IDictionary<string, object> parameters)
    {
        try
        {
            CrossFirebaseAnalytics.Current.LogEvent(eventName, parameters);
        }
        catch { }
    }
}
