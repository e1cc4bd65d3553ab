/*
 * Starts the app by choosing a first page based on internet access, then listens for three
 * messenger events: open a store link, store a new OAuth token, and report this device with its
 * push token. Device reports are posted as JSON to a logs endpoint, with the install id in the
 * query and, when an OAuth token is stored, a bearer header. Tokens and the install id go to
 * SecureStorage on supported devices and to Preferences otherwise. A stored OAuth update then
 * calls UpdatePush, so the new bearer token is used for that report. Errors are logged through
 * EventHelper rather than rethrown.
 */
using System;
using System.Net.Http;
using System.Threading.Tasks;
using CommunityToolkit.Mvvm.Messaging;
using hamyar.Helpers;
using hamyar.Models;
using Microsoft.Maui.ApplicationModel;
using Microsoft.Maui.Devices;
using Microsoft.Maui.Storage;
using Plugin.Firebase.CloudMessaging;
using System.Net.Http.Headers;
using System.Text;
using System.Text.Json;

namespace hamyar;

[Android.Runtime.Preserve(AllMembers = true)]
public partial class App : Microsoft.Maui.Controls.Application
{
    /// <summary>
    /// Read from Preferences on every access, so a changed stored value affects later requests; the
    /// value needs a trailing slash because "logs" is appended directly.
    /// </summary>
    private static string api_url => Preferences.Get("hs-api-url", "https://api.altarix.com/v1/");

    /// <summary>
    /// Shared by every UpdatePush call; once set, its default Authorization header stays on later
    /// requests.
    /// </summary>
    HttpClient client = new();

    public App()
	{
		InitializeComponent();

		// Connectivity is checked once, at startup; event registration below happens either way.
		if (Microsoft.Maui.Networking.Connectivity.NetworkAccess == Microsoft.Maui.Networking.NetworkAccess.Internet)
		    MainPage = new Microsoft.Maui.Controls.NavigationPage(new MainPage());
		else
            MainPage = new Microsoft.Maui.Controls.NavigationPage(new ErrorPage());

        RegisterEvents();
    }

    private void RegisterEvents()
    {
        // Registration runs on a background task, so a message sent right after construction may
        // arrive before the handlers exist.
        Task.Factory.StartNew(() => {
            WeakReferenceMessenger.Default.Register<object, string, string>(this, Events.UpdatePush, UpdatePush);
            WeakReferenceMessenger.Default.Register<object, string, string>(this, Events.UpdateOAuth, UpdateOAuth);

            WeakReferenceMessenger.Default.Register<object, string, string>(this, Events.UpdateApp, UpdateApp);
        });
    }

    private void UpdateApp(object sender, string storeUrl)
    {
        try
        {
            // Any exception thrown synchronously, such as for a malformed URL, is swallowed so the
            // messenger handler never throws.
            Launcher.OpenAsync(storeUrl);
        }
        catch { }
    }


    private void UpdateOAuth(object sender, string oauth)
    {
        Task.Factory.StartNew(async () => {
            try
            {
                // Readers of this key must use the same branch, since the two stores are separate.
                if (Utilities.IsSupportedDevice())
                {
                    await SecureStorage.SetAsync("hs-oauth-token", oauth);
                }
                else
                {
                    Preferences.Set("hs-oauth-token", oauth);
                }
                string? token = null;
                try
                {
                    // If fetching the push token fails, token stays null and UpdatePush falls back
                    // to the last saved push token.
                    token = await CrossFirebaseCloudMessaging.Current.GetTokenAsync();
                }
                catch { }
                UpdatePush(this, token);
            }
            catch (Exception ex)
            {
                EventHelper.LogEvent("UpdateOAuth", "error", ex.Message);
            }
        });
    }

    private void UpdatePush(object sender, string token)
    {
        Task.Factory.StartNew(async () => {
            try
            {
                // If CheckInstallId fails this is null, and the request is still sent with an
                // empty iid query value.
                string? installId = await CheckInstallId();
                // An empty token means no new one was supplied, so the previously saved token is
                // reported instead.
                if (string.IsNullOrEmpty(token))
                {
                    if (Utilities.IsSupportedDevice())
                    {
                        token = await SecureStorage.GetAsync("hs-push-token");
                    }
                    else
                    {
                        token = Preferences.Get("hs-push-token", null);
                    }
                }

                // The install id doubles as RequestId; screenSize is height then width, for
                // example a 2400 by 1080 display gives "2400x1080".
                ApiRequest<DeviceLog> requestData = new()
                {
                    RequestId = installId,
                    ClientDate = DateTime.Now,
                    ClientDevice = new Models.Device
                    {
                        InstallId = installId,
                        AppName = AppInfo.PackageName,
                        AppVersion = "4.0.0",
                        Version = "0.0.4"
                    },
                    Data = new DeviceLog
                    {
                        pushToken = token,
                        appBuild = AppInfo.BuildString,
                        appVersion = AppInfo.VersionString,
                        appNamespace = "AltaRix.Hamyar.App",
                        model = DeviceInfo.Model,
                        oemName = DeviceInfo.Manufacturer,
                        osApiLevel = DeviceInfo.Version.Major,
                        osName = DeviceInfo.Platform.ToString(),
                        osBuild = DeviceInfo.Idiom.ToString(),
                        osVersion = DeviceInfo.VersionString,
                        sdkName = DeviceInfo.DeviceType.ToString(),
                        screenSize = $"{DeviceDisplay.MainDisplayInfo.Height}x{DeviceDisplay.MainDisplayInfo.Width}"
                    }
                };

                string post_data = JsonSerializer.Serialize(requestData);

                string? oauth = null;
                if (Utilities.IsSupportedDevice())
                {
                    oauth = await SecureStorage.GetAsync("hs-oauth-token");
                }
                else
                {
                    oauth = Preferences.Get("hs-oauth-token", null);
                }
                // Without a stored token the header is left as it was, possibly holding a token
                // from an earlier call.
                if (!string.IsNullOrEmpty(oauth))
                {
                    client.DefaultRequestHeaders.Authorization = new AuthenticationHeaderValue("Bearer", oauth);
                }

                HttpResponseMessage? res = null;
                try
                {
                    // The body is read and discarded; the status code is not checked, so a
                    // non-success reply does not reach the catch.
                    res = await client.PostAsync($"{api_url}logs?iid={installId}", new StringContent(post_data, Encoding.UTF8, "application/json"));
                    await res.Content.ReadAsStringAsync();
                }
                catch (Exception exx)
                {
                    // res is non-null here only when the failure came after the POST returned,
                    // while reading the body.
                    if (res != null)
                        await res.Content.ReadAsStringAsync();
                    EventHelper.LogEvent("UpdatePush", "error", exx.Message);
                }

                // Saved even if the POST failed, since its error was already caught above.
                if (!string.IsNullOrEmpty(token))
                {
                    if (Utilities.IsSupportedDevice())
                    {
                        await SecureStorage.SetAsync("hs-push-token", token);
                    }
                    else
                    {
                        Preferences.Set("hs-push-token", token);
                    }
                }
            }
            catch (Exception ex)
            {
                EventHelper.LogEvent("UpdatePush", "error", ex.Message);
            }
        });
    }


    /// <summary>
    /// Returns the persistent install id, creating it on first use as a GUID in "N" format (32 hex
    /// digits, no hyphens), or null if storage access throws.
    /// </summary>
    internal async static Task<string?> CheckInstallId()
    {
        try
        {
            string installKey = "hs-install-id";
            string? installId;
            if (Utilities.IsSupportedDevice())
            {
                installId = await SecureStorage.GetAsync(installKey);
            }
            else
            {
                installId = Preferences.Get(installKey, null);
            }
            if (string.IsNullOrEmpty(installId))
            {
                installId = Guid.NewGuid().ToString("N");
                if (Utilities.IsSupportedDevice())
                {
                    await SecureStorage.SetAsync(installKey, installId);
                }
                else
                {
                    Preferences.Set(installKey, installId);
                }
            }
            return installId;
        }
        catch (Exception ex)
        {
            EventHelper.LogEvent("CheckInstallId", "error", ex.Message);
        }
        return null;
    }

    private static string AppName = "hamyar.altarix.com";
}
