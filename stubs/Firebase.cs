// Stand-ins for Plugin.Firebase's Analytics and Cloud Messaging: events are recorded; the push token is the one
// that the host, as Firebase, hands over.
using Stubs;

namespace Plugin.Firebase.Analytics
{
    public interface IFirebaseAnalytics
    {
        void LogEvent(string eventName, IDictionary<string, object>? parameters);

        void SetUserId(string? id);
    }

    public static class CrossFirebaseAnalytics
    {
        public static IFirebaseAnalytics Current { get; } = new RecordedAnalytics();

        class RecordedAnalytics : IFirebaseAnalytics
        {
            public void LogEvent(string eventName, IDictionary<string, object>? parameters) =>
                Recorded.Add("event", string.Join(" ", new[] { eventName }.Concat(parameters?.Select(p => $"{p.Key}={p.Value}") ?? [])));

            public void SetUserId(string? id) => Recorded.Add("event", $"(user id {id})");
        }
    }
}

namespace Plugin.Firebase.CloudMessaging
{
    public interface IFirebaseCloudMessaging
    {
        Task CheckIfValidAsync();

        Task<string> GetTokenAsync();
    }

    public static class CrossFirebaseCloudMessaging
    {
        public static IFirebaseCloudMessaging Current { get; } = new Messaging();

        /// <summary>The token that Firebase gave this device last (the host's "push TOKEN")</summary>
        internal static string? Token { get; set; }

        class Messaging : IFirebaseCloudMessaging
        {
            public Task CheckIfValidAsync() => Task.CompletedTask;

            public Task<string> GetTokenAsync() =>
                Token is string token ? Task.FromResult(token) : Task.FromException<string>(new InvalidOperationException("Couldn't retrieve FCM token"));
        }
    }
}
