/*
 * Runs the app's single Android activity. On creation it sets up Firebase and forwards each
 * push-token change as an UpdatePush message. A view intent for the listed https hosts becomes a
 * DeepLink message, both at launch and when a link reopens the running app.
 */
using Android.App;
using Android.Content;
using Android.Content.PM;
using Android.OS;
using hamyar.Helpers;
using Plugin.Firebase.CloudMessaging;
using Plugin.Firebase.Core.Platforms.Android;

namespace hamyar;

/// <summary>
/// SingleTask keeps one instance, so a link tapped while the app runs reaches OnNewIntent instead
/// of creating a new activity.
/// </summary>
[Activity(Theme = "@style/Maui.SplashTheme", MainLauncher = true, LaunchMode = LaunchMode.SingleTask,
    ConfigurationChanges = ConfigChanges.ScreenSize | ConfigChanges.Orientation | ConfigChanges.UiMode | ConfigChanges.ScreenLayout | ConfigChanges.SmallestScreenSize | ConfigChanges.Density)]
[IntentFilter(new[] { Intent.ActionView },
    Categories = new[] { Intent.CategoryDefault, Intent.CategoryBrowsable },
    DataScheme = "https", DataHosts = new[] { "hamyar.altarix.com", "my.altarix.com" }, AutoVerify = true)]
public class MainActivity : MauiAppCompatActivity
{
    protected override void OnCreate(Bundle? savedInstanceState)
    {
        base.OnCreate(savedInstanceState);
        try
        {
            CrossFirebase.Initialize(this, () => Platform.CurrentActivity!);
            CrossFirebaseCloudMessaging.Current.TokenChanged += (sender, e) => Utilities.Notify(Events.UpdatePush, e.Token);
        }
        catch (Exception ex)
        {
            EventHelper.LogEvent("MainActivity", "error", ex.Message);
        }
        // Outside the try, so a launch link is still forwarded when Firebase setup throws.
        SendDeepLink(Intent);
    }

    protected override void OnNewIntent(Intent? intent)
    {
        base.OnNewIntent(intent);
        SendDeepLink(intent);
    }

    static void SendDeepLink(Intent? intent)
    {
        if (intent?.Action == Intent.ActionView && intent.DataString is string link)
            Utilities.Notify(Events.DeepLink, new Uri(link));
    }
}
