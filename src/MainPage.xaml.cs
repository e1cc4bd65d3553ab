/*
 * Hosts a single web view (hsWebView) and acts as its Android shell: it tunes the native WebView,
 * watches each navigation and turns certain URLs into native actions such as sharing, opening
 * files, asking for permissions or launching other apps. Navigation-start events decide whether to
 * cancel a URL and handle it natively. Navigation-completed events read the login token from
 * document.cookie, request permissions for hash-tagged pages and start the report capture. The
 * fields last_request_url, last_request_c_url, last_signal, last_deep_url and is_last_auth_page
 * carry state between these events and the back button. Messenger registrations bring in deep
 * links, permission requests and SMS codes, and the authenticated status call fills hamyar_info,
 * which SharePage reads and then clears.
 */
using System.Text.Json;
using System.ComponentModel;
using Microsoft.Maui.Controls.PlatformConfiguration.AndroidSpecific;
using Microsoft.Maui.Handlers;
using Service = hamyar.Helpers.Utilities;
using CommunityToolkit.Mvvm.Messaging;
using hamyar.Services;
using CommunityToolkit.Maui.Alerts;
using Android.Views;
using hamyar.Extenstions;
using System.Collections.Specialized;
using System.Web;
using ContentPage = Microsoft.Maui.Controls.ContentPage;
using DataTransfer = Microsoft.Maui.ApplicationModel.DataTransfer;
using hamyar.Models;

namespace hamyar
{
    [Android.Runtime.Preserve(AllMembers = true)]
    public partial class MainPage : ContentPage
    {
        /// <summary>
        /// Time of the last exit-prompt back press in milliseconds (DateTime ticks divided by ticks
        /// per millisecond); it starts at 0, so the first such press always lands outside the 4000
        /// ms window.
        /// </summary>
        long lastPress;

        /// <summary>
        /// Set when the auth page or a pending-order page is reached; while true, the next
        /// completed navigation that reaches the token branch reads document.cookie for the login
        /// token and then clears it.
        /// </summary>
        bool is_last_auth_page = false;
        /// <summary>
        /// URL of the last signal page with any #share suffix removed; the fallback share text uses
        /// it when no profile data could be fetched.
        /// </summary>
        string last_signal = null;
        /// <summary>
        /// Target of the last deep link; the back button clears it after sending the view to the
        /// root URL once.
        /// </summary>
        string last_deep_url = null;
        /// <summary>
        /// URL of the most recent navigation start; used to skip repeated starts, to choose the
        /// share target and by the back button.
        /// </summary>
        string last_request_url = null;
        /// <summary>
        /// URL of the most recent completed navigation; it is compared before being overwritten, so
        /// checks in the completed handler see the previous page.
        /// </summary>
        string last_request_c_url = null;
        /// <summary>
        /// Guard for PrintReport so that triggers arriving close together do not run two captures
        /// at once.
        /// </summary>
        bool is_capture_running = false;
        /// <summary>
        /// Root of the web app, with a trailing slash; IsExternalUrl treats any lower-cased URL
        /// that does not start with it as external.
        /// </summary>
        const string app_domain_url = "https://hamyar.altarix.com/";
        /// <summary>
        /// Read from Preferences on every access, so a changed "hs-api-url" value takes effect on
        /// the next request; otherwise the default base is used.
        /// </summary>
        static string api_url => Preferences.Get("hs-api-url", "https://api.altarix.com/v1/");

        /// <summary>
        /// Filled by GetHamyarInfo; SharePage sets it back to null after a personalized share so
        /// the next share fetches fresh data.
        /// </summary>
        HamyarInfo hamyar_info = null;
        bool errorResolved = false;

        IDisposable _observer;

        /// <summary>
        /// One shared client: GetHamyarInfo rewrites its default Authorization header, while
        /// OpenFile sets the header on each request instead.
        /// </summary>
        HttpClient client = new HttpClient();

        int lastIndex = -1;

        public MainPage()
        {
            InitializeComponent();
            // Startup work that needs the page to be live (Firebase check, install id, analytics
            // init) runs from the Loaded handler, not from the constructor.
            Loaded += MainPage_Loaded;
            // Hides the navigation bar so the web view fills the screen.
            NavigationPage.SetHasNavigationBar(this, false);

            try
            {
                RegisterEvents();
                // Appends to the global window handler mapper, so every window gets AdjustResize:
                // the layout shrinks above the soft keyboard and focused web inputs stay visible.
                // Any exception here is swallowed so the page still constructs.
                WindowHandler.Mapper.AppendToMapping("IWindow", async (handler, view) =>
                {
                    handler.PlatformView.Window.SetSoftInputMode(SoftInput.AdjustResize);
                });
            }
            catch (Exception ex)
            {

            }

        }

        /// <summary>
        /// Register Event Handler
        /// </summary>
        void RegisterEvents()
        {
            // Registration runs on a thread-pool task; a message sent before the task has run is
            // not delivered to this page. Each Helpers.Events token selects one channel, and the
            // weak-reference messenger does not keep the page alive.
            Task.Factory.StartNew(() =>
            {
                WeakReferenceMessenger.Default.Register<object, Uri, string>(this, Helpers.Events.DeepLink, DeepLinkReceived);
                WeakReferenceMessenger.Default.Register<object, string, string>(this, Helpers.Events.Camera, GetCameraPermission);
                WeakReferenceMessenger.Default.Register<object, string, string>(this, Helpers.Events.StoragePermission, GetStoragePermission);
                WeakReferenceMessenger.Default.Register<object, string, string>(this, Helpers.Events.StorageAndCamera, GetStorageAndCameraPermission);
                WeakReferenceMessenger.Default.Register<object, string, string>(this, Helpers.Events.SmsRecieved, autoCompleteCode);
            });
        }

        /// <summary>
        /// Event received handler for SMS
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="code"></param>
        async void autoCompleteCode(object sender, string code)
        {
            // The code is JSON-serialized so that quotes or backslashes still form a valid
            // JavaScript string literal, and null becomes "" so nothing is filled. Character i
            // goes to the i-th input element after i*100 ms; for example "4821" fills inputs 0 to
            // 3 at 0, 100, 200 and 300 ms. This expects the page to have at least as many input
            // elements as the code has characters.
            var js = $@"const code = {JsonSerializer.Serialize(code ?? "")};
                const inputs = document.getElementsByTagName(""input"");
   
                for (let i = 0; i < code.length; i++) {{
                  setTimeout(() => {{
                    inputs[i].dispatchEvent(new KeyboardEvent('keypup', {{'key': code[i]}}));
                    inputs[i].dispatchEvent(new Event(""input"", {{ bubbles: true }}));
                    inputs[i].value = code[i];
                  }}, i * 100);
            }}";
            await hsWebView.EvaluateJavaScriptAsync(js);
        }

        /// <summary>
        /// Event received on Page loaded
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private async void MainPage_Loaded(object sender, EventArgs e)
        {
            // The Firebase messaging check has its own try so that a failure there does not stop
            // the install-id step.
            try
            {
                await Plugin.Firebase.CloudMessaging.CrossFirebaseCloudMessaging.Current.CheckIfValidAsync();
            }
            catch (Exception)
            {
            }
            try
            {
                // Analytics are initialised only after CheckInstallId completes; if that call
                // throws, Init is skipped.
                await App.CheckInstallId();
                Helpers.EventHelper.Init();
            }
            catch (Exception)
            {
            }
        }

        /// <summary>
        /// The native WebView exists only once a handler is attached, so the settings are applied
        /// here, each time the handler changes.
        /// </summary>
        protected override void OnHandlerChanged()
        {
            base.OnHandlerChanged();
            // Setup webview 
            try
            {
                // The cast yields null before a handler exists or on other platforms; the settings
                // block is then skipped, but the cookie lines still run.
                var webView = hsWebView?.Handler?.PlatformView as Android.Webkit.WebView;
                if (webView != null)
                {
                    // With multiple-window support off, links that would open a new window load in
                    // this same view and so go through the navigation handlers.
                    webView.Settings.SetSupportMultipleWindows(false);
                    webView.Settings.JavaScriptCanOpenWindowsAutomatically = true;
                    webView.Settings.MediaPlaybackRequiresUserGesture = false;
                    webView.Settings.AllowFileAccessFromFileURLs = false;
                    webView.Settings.AllowFileAccess = true;
                    webView.Settings.SetGeolocationEnabled(true);
                    webView.Settings.SetGeolocationDatabasePath(webView.Context?.FilesDir?.Path);
                    webView.Settings.JavaScriptEnabled = true;
                    webView.Settings.DomStorageEnabled = true;
                    webView.Settings.SetSupportZoom(false);
                    // No cache, plus clearing the cache and history, means each new handler starts
                    // with freshly loaded pages and an empty back stack.
                    webView.Settings.CacheMode = Android.Webkit.CacheModes.NoCache;
                    webView.ClearCache(true);
                    webView.ClearHistory();
                }
                // Cookies must be accepted because the login token is later read from
                // document.cookie in the navigation-completed handler.
                Android.Webkit.CookieManager.Instance?.SetAcceptCookie(true);
                Android.Webkit.CookieManager.Instance?.SetAcceptThirdPartyCookies(webView, true);
            }
            catch (Exception)
            {
            }
        }
        /// <summary>
        /// Check and request camera permission
        /// </summary>
        async void GetCameraPermission(object recipient, string message)
        {
            // Invoked through the Camera messenger channel; the message text is not used.
            await Service.CheckAndRequestCameraPermission();
        }

        /// <summary>
        /// Check and request storage permission
        /// </summary>
        async void GetStoragePermission(object sender, string message)
        {
            await Service.CheckAndRequestStoragePermission();
        }

        /// <summary>
        /// Check and request storage and camera permissions
        /// </summary>
        async void GetStorageAndCameraPermission(object sender, string message)
        {
            await Service.CheckAndRequestStorageAndCameraPermission();
        }

        /// <summary>
        /// Event Received for Deep Link
        /// </summary>
        private void DeepLinkReceived(object sender, Uri arg)
        {
            // A null deep link is ignored.
            if (arg == null)
            {
                return;
            }
            hsWebView.Source = "https://hamyar.altarix.com/#home";
            // A host starting with "my." maps to the my-services page and keeps only the query,
            // e.g. "?id=7" becomes my-services?id=7. Any other host maps its path and query onto
            // app_domain_url, e.g. "/order/5?x=1" becomes app_domain_url + "order/5?x=1".
            if (arg.Host.ToLowerInvariant().StartsWith("my.", StringComparison.Ordinal))
            {
                last_deep_url = "https://hamyar.altarix.com/hamyar/my-services" + arg.Query;
            }
            else
            {
                last_deep_url = app_domain_url + arg.PathAndQuery.TrimStart('/');
            }

            hsWebView.Source = last_deep_url;
        }

        /// <summary>
        /// On device back button pressed
        /// </summary>
        protected override bool OnBackButtonPressed()
        {
            // Web history comes first, except on the root URL, where going back inside the view is
            // not taken.
            if (hsWebView.CanGoBack)
            {
                if (hsWebView.Source?.ToString() != app_domain_url)
                {
                    hsWebView.GoBack();
                    return true;
                }
            }


            // After a deep link, one back press returns to the root and forgets the deep link.
            if (!string.IsNullOrEmpty(last_deep_url))
            {
                hsWebView.Source = app_domain_url;
                last_deep_url = null;
                return true;
            }

            // While last_request_url holds a value, back reloads that URL and consumes the press,
            // so the exit prompt below is reached only when no navigation start has been recorded.
            if (!string.IsNullOrEmpty(last_request_url))
            {
                hsWebView.Source = last_request_url;
                last_deep_url = null;
                return true;
            }

            // Double-press exit: a press more than 4000 ms after the last prompt shows a toast and
            // is consumed. For example, a press at 10000 ms shows the toast and a press at 12500
            // ms (2500 ≤ 4000) falls through to the base handler.
            var msTicks = DateTime.UtcNow.Ticks / TimeSpan.TicksPerMillisecond;
            if (msTicks - lastPress > 4000)
            {
                lastPress = msTicks;
                var text = "برای خروج از اپ دوباره دکمه بازگشت را بفشارید";
                var cancellationTokenSource = new CancellationTokenSource();
                var toast = CommunityToolkit.Maui.Alerts.Toast.Make(text, CommunityToolkit.Maui.Core.ToastDuration.Short, 14);
                // The toast task is waited on synchronously because this override must return a
                // bool.
                toast.Show(cancellationTokenSource.Token).Wait();
                return true;
            }
            return base.OnBackButtonPressed();
        }

        /// <summary>
        /// Share current page link/QL to other apps
        /// </summary>
        async void SharePage()
        {
            // A share link containing "/customer#share" sends a fixed customer referral text and
            // logs share_profile; every other share link produces a worker-profile message.
            if (last_request_url?.Contains("/customer#share") == true)
            {
                await DataTransfer.Share.RequestAsync(new DataTransfer.ShareTextRequest
                {
                    Title = "معرفی نیک‌کار",
                    Text = "دوست خوبم سلام \r\nمی‌خوام یک شرکتی رو بهت معرفی کنم که تو مدتی که شناختمش تجربه خوبی از کار باهاش دارم.\r\nنیک‌کار یک سامانه هوشمند درخواست خدمات در محله که بیش از ۴۰۰ نوع خدمات مختلف رو ارائه میده.\r\nاز نظافت و برقکاری تا اسباب‌کشی و آرایشگری در محل.\r\nنیک‌کار رو به تو هم پیشنهاد می‌کنم.\r\nحتما امتحانش کن.\r\nhttps://altarix.com"
                });

                Helpers.EventHelper.LogEvent("share_profile");
            }
            else
            {
                // Profile data is fetched on demand. If it is still null (no token, or the request
                // failed), the generic text is used, ending in last_signal when that contains
                // "signal" and in the default link otherwise.
                if (hamyar_info == null)
                {
                    await GetHamyarInfo();
                }

                if (hamyar_info == null)
                {
                    var share_msg = "همیار نیک‌کار، آماده‌ی خدمت رسانی به مشتریان نیک‌کار است.\nاز طریق لینک زیر می‌توانید وارد صفحه سیگنال این همیار شده و نمونه‌ کارها، سابقه‌ی فعالیت و نظراتش را مشاهده کنید.\nهم چنین می‌توانید از طریق این صفحه، به طور مستقیم از این همیار، درخواست سرویس نمایید.\n" + ((last_signal?.Contains("signal") ?? false) ? last_signal : "https://altarix.com");
                    await DataTransfer.Share.RequestAsync(new DataTransfer.ShareTextRequest
                    {
                        Title = "معرفی همیار نیک‌کار",
                        Text = share_msg
                    });
                }
                else
                {
                    // When Grade equals the default grade word it is left out; otherwise Grade and
                    // a space come before the quoted name. The text ends with RefferLink, or the
                    // default link when that is null.
                    var share_msg = "معرفی همیار نیک‌کار" + Environment.NewLine + $"همیار {(hamyar_info.Grade == "همیار" ? "" : hamyar_info.Grade + " ")}‌“{hamyar_info.FullName}”، با امتیاز {hamyar_info.Score} و {hamyar_info.FinishedRequestOrderCount} سرویس انجام شده در زمینه‌ی {hamyar_info.MasterSkill}، آماده‌ی همیاری به مشتریان نیک‌کار است.\n" + "از طریق لینک زیر می‌توانید وارد صفحه سیگنال این همیار شده و نمونه‌ کارها، سابقه‌ی فعالیت و نظراتش را مشاهده کنید.\nهم چنین می‌توانید از طریق این صفحه، به طور مستقیم از این همیار، درخواست سرویس نمایید.\n" + (hamyar_info.RefferLink ?? "https://altarix.com");
                    // The share target is picked by substring of last_request_url: "telegram"
                    // opens the tg scheme, "whatsapp" opens the whatsapp send scheme, and anything
                    // else opens the system share sheet. The text is URL-encoded because it
                    // travels as a query value.
                    if (last_request_url.Contains("telegram"))
                        await Launcher.OpenAsync(new Uri("tg://msg_url?text=" + System.Net.WebUtility.UrlEncode(share_msg)));
                    else if (last_request_url.Contains("whatsapp"))
                        await Launcher.OpenAsync(new Uri("whatsapp://send?text=" + System.Net.WebUtility.UrlEncode(share_msg) + "&abid=RECIPIENT_ADDRESSBOOK_ID"));
                    else
                        await DataTransfer.Share.RequestAsync(new DataTransfer.ShareTextRequest
                        {
                            Title = "معرفی همیار نیک‌کار",
                            Text = share_msg
                        });

                    Helpers.EventHelper.LogEvent("share_signal", "hamyar", hamyar_info?.HamyarCode);
                    // Cleared after use so the next share fetches the profile again.
                    hamyar_info = null;
                }

            }

        }

        /// <summary>
        /// Request hamyar info, status and score and ...
        /// </summary>
        async Task GetHamyarInfo(string token = null)
        {
            try
            {
                // An explicit token (passed after login) is used as given; otherwise it comes from
                // SecureStorage on supported devices and from Preferences elsewhere.
                if (string.IsNullOrEmpty(token))
                {
                    if (Helpers.Utilities.IsSupportedDevice())
                    {
                        token = await SecureStorage.Default.GetAsync("hs-oauth-token");
                    }
                    else
                    {
                        token = Preferences.Get("hs-oauth-token", null);
                    }
                }

                // attach token to current header
                client.DefaultRequestHeaders.Remove("Authorization");
                // Remove-then-add keeps a single Authorization value across repeated calls. The
                // header is written even when the token is null, and the method returns before any
                // request in that case.
                client.DefaultRequestHeaders.TryAddWithoutValidation("Authorization", "Bearer " + token);

                if (token == null)
                    return;

                // The status response is wrapped in ApiResult and only resultData is kept; any
                // exception is logged, and hamyar_info keeps its previous value.
                var hamyarStatus = await client.GetStringAsync(api_url + "hamyar/GetStatus");

                if (!string.IsNullOrEmpty(hamyarStatus))
                {
                    var res = JsonSerializer.Deserialize<ApiResult<HamyarInfo>>(hamyarStatus);
                    hamyar_info = res?.resultData;
                }
            }
            catch (Exception ex)
            {
                Helpers.EventHelper.LogEvent("GetHamyarInfo", "error", ex.Message);
            }
        }

        /// <summary>
        /// Prevent external pages(facebook, whatsapp and...)
        /// </summary>
        /// <returns></returns>
        bool IsSharedUrl(string url)
        {
            if (!string.IsNullOrEmpty(url))
            {
                // Matches share fragments written with a raw "|" or its encoded form "%7C", the
                // fixed social-profile prefixes and the whatsapp send scheme. Matching URLs are
                // cancelled and handled by SharePage.
                if (url.Contains("#share|") || url.Contains("#share%7C")
                    || url.StartsWith("https://www.facebook.com/AltaRix/")
                    || url.StartsWith("https://www.linkedin.com/company/altarix")
                    || url.StartsWith("http://instagram.com/altarix")
                    || url.StartsWith("whatsapp://send")
                    || url.StartsWith("https://twitter.com/AltaRix")
                    || url.StartsWith("https://t.me/AltaRix")
                    || url.StartsWith("https://telegram.me/"))
                {
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// Capture service report page and share it as an image
        /// </summary>
        async Task CaptureShareBilling()
        {
            try
            {
                // Captures the whole app screen, not just the web content, and writes it as a PNG
                // in the cache directory.
                var screenshot = await Screenshot.CaptureAsync();
                var stream = await screenshot.OpenReadAsync();

                var file = Path.Combine(FileSystem.CacheDirectory, "screenshot" + DateTime.Now.ToString("yyyy-MM-dd-mm-ss") + ".png");
                // CreateNew throws if a file with that name already exists; like any other error
                // here, that is caught and logged, and nothing is shared.
                using (var fs = File.Open(file, FileMode.CreateNew))
                {
                    await stream.CopyToAsync(fs);
                    await fs.FlushAsync();

                }

                // Source bounds are set only for iOS tablets; every other platform gets Rect.Zero.
                await DataTransfer.Share.RequestAsync(new DataTransfer.ShareFileRequest
                {
                    Title = "اشتراک رسید خدمت",
                    File = new DataTransfer.ShareFile(file),
                    PresentationSourceBounds = DeviceInfo.Platform == DevicePlatform.iOS && DeviceInfo.Idiom == DeviceIdiom.Tablet
                                    ? new Rect(0, 20, 0, 0)
                                    : Rect.Zero
                });
            }
            catch (Exception ex)
            {
                Helpers.EventHelper.LogEvent("CaptureShareBilling", "error", ex.Message);
            }

        }

        void hsWebView_OnNavigationError(object sender, int e)
        {
        }

        /// <summary>
        /// web view navigating event, check some url format to open external pages or show rating modal
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        async void hsWebView_OnNavigationStarted(object sender, WebNavigatingEventArgs e)
        {
            // Skip Duplicate requests
            if (last_request_url == e.Url && !IsSharedUrl(e.Url) && !IsFileRequest(e.Url) && !IsExternalUrl(e.Url))
                return;

            // Save All navigation event
            _ = Task.Factory.StartNew(() =>
            {
                TrackEvent(e.Url);
            });

            // Recorded before routing so that SharePage and the back button see the current URL.
            last_request_url = e.Url;

            // Branch order sets priority: share, file, signal page, auth, external, then in-app. A
            // signal URL therefore loads in the view even if its host is not app_domain_url.
            if (IsSharedUrl(e.Url))
            {
                // Share application with dialog
                e.Cancel = true;
                SharePage();
            }
            else if (IsFileRequest(e.Url))
            {
                e.Cancel = true;
                await OpenFile(e.Url);
            }
            else if (IsSignalPage(e.Url))
            {
                // Strips the share suffix, e.g. ".../signal/42#share" becomes ".../signal/42";
                // IndexOf > 0 excludes a URL that starts with "#share".
                if (e.Url.IndexOf("#share") > 0)
                {
                    last_signal = e.Url.Substring(0, e.Url.IndexOf("#share"));
                }
                else
                {
                    last_signal = e.Url;
                }

                // Profile data is fetched in the background so that a later share from this page
                // already has it.
                _ = Task.Factory.StartNew(async () =>
                {
                    await GetHamyarInfo();
                });
            }
            else if (hsWebView.Source?.ToString() == "https://hamyar.altarix.com/auth" || e.Url.Contains("/order/pending"))
            {
                is_last_auth_page = true;
            }
            else if (IsExternalUrl(e.Url))
            {
                // External URLs are cancelled in the view and handed to the OS launcher.
                e.Cancel = true;
                await Launcher.OpenAsync(e.Url);
            }
            else
            {
                // On other in-app pages, the auth flag is kept only while the current Source is
                // the root URL.
                if (is_last_auth_page)
                {
                    if (hsWebView.Source?.ToString() != app_domain_url)
                    {
                        is_last_auth_page = false;
                    }
                }
                last_signal = null;
            }


        }

        /// <summary>
        /// Save current URL to server
        /// </summary>
        void TrackEvent(string uri)
        {
            // Builds an analytics event name from the URL path and fragment; any exception, such
            // as reading Query on a relative Uri, is swallowed so tracking never affects
            // navigation.
            if (!string.IsNullOrEmpty(uri))
            {
                try
                {
                    // Ignore some urls
                    if (Uri.TryCreate(uri, UriKind.RelativeOrAbsolute, out Uri myUri))
                    {

                        var dic = HttpUtility.ParseQueryString(myUri.Query);
                        var path = myUri.LocalPath;
                        if (path != null)
                        {
                            if (path.Contains("-"))
                            {
                                // Dashes become underscores, e.g. "/my-services" gives the event
                                // "my_services".
                                path = path.Replace("-", "_");
                            }
                            if (dic == null)
                            {
                                dic = new NameValueCollection();
                            }
                            var majorPath = path.Split(new[] { '/' }, StringSplitOptions.RemoveEmptyEntries);
                            var minorPath = myUri.Fragment?.TrimStart('#');

                            var eventName = "";

                            // Three segments: "/billing/report/55" gives "billing_report"; other
                            // paths give all three, e.g. "/a/b/c" gives "a_b_c".
                            if (majorPath.Length == 3)
                            {
                                if (majorPath[0] == "billing")
                                {
                                    eventName = $"{majorPath[0]}_{majorPath[1]}";
                                }
                                else
                                {
                                    eventName = $"{majorPath[0]}_{majorPath[1]}_{majorPath[2]}";
                                }
                            }
                            else if (majorPath.Length == 2)
                            {
                                // "/signal/42" gives "signal" with hamyar=42 and "/service/x"
                                // gives "service" with category=x; any other pair is joined with
                                // "_".
                                if (majorPath[0] == "signal")
                                {
                                    eventName = majorPath[0];
                                    dic.Add("hamyar", majorPath[1]);
                                }
                                else if (majorPath[0] == "service")
                                {
                                    eventName = majorPath[0];
                                    dic.Add("category", majorPath[1]);
                                }
                                else
                                {
                                    eventName = $"{majorPath[0]}_{majorPath[1]}";
                                }
                            }
                            else if (majorPath.Length == 1)
                            {
                                // "/order?level=2" gives "order_level_2".
                                if (majorPath[0] == "order" && dic.AllKeys.Contains("level"))
                                {
                                    eventName = $"{majorPath[0]}_level_{dic["level"]}";
                                }
                                else
                                {
                                    eventName = $"{majorPath[0]}";
                                }
                            }


                            // The first "_"-separated part of the fragment is appended, e.g.
                            // "#share_x" adds "_share". With no path segments this gives a name
                            // like "_home".
                            if (!string.IsNullOrEmpty(minorPath))
                            {
                                var minorSections = minorPath.Split(new[] { '_' }, StringSplitOptions.RemoveEmptyEntries);
                                eventName = $"{eventName}_{minorSections[0]}";
                            }

                            if (!string.IsNullOrEmpty(eventName))
                            {
                                Helpers.EventHelper.LogEvent(eventName, dic.ToDictionary());
                            }
                            else
                            {
                                // Paths of zero or four or more segments without a fragment are
                                // logged as "home".
                                Helpers.EventHelper.LogEvent("home", dic.ToDictionary());
                            }

                        }
                    }
                }
                catch
                {
                }
            }
        }

        bool IsExternalUrl(string uri)
        {
            // Comparison is prefix-based on the lower-cased URL; null or empty returns false, and
            // schemes like tel: or mailto: count as external.
            if (!string.IsNullOrEmpty(uri))
                if (uri?.ToLower().StartsWith(app_domain_url) == false)
                {
                    return true;
                }
            return false;
        }

        async Task OpenFile(string uri)
        {
            // This check is case-sensitive, unlike IsFileRequest, so other casings of the export
            // fragment go to the launcher branch.
            if (uri.Contains("ExportWallet&period="))
            {
                string token = "";
                if (Helpers.Utilities.IsSupportedDevice())
                {
                    token = await SecureStorage.GetAsync("hs-oauth-token");
                }
                else
                {
                    token = Preferences.Get("hs-oauth-token", null);

                }
                // Only the final character of the URL is sent as the period, e.g. "...&period=3"
                // requests period=3, so the period is expected to be one character.
                var web_uri = new Uri(api_url + "hamyar/ExportWalletTransactions?period=" + uri.Substring(uri.Length - 1));
                try
                {
                    using var request = new HttpRequestMessage(HttpMethod.Get, web_uri);
                    request.Headers.TryAddWithoutValidation("Authorization", "Bearer " + token);
                    using var response = await client.SendAsync(request);
                    response.EnsureSuccessStatusCode();

                    var disposition = response.Content.Headers.ContentDisposition;
                    // The file name comes from Content-Disposition, preferring FileNameStar, with
                    // quotes trimmed; GetFileName drops any directory part so the file stays in
                    // the cache directory. It falls back to report.xls.
                    var fileName = Path.GetFileName((disposition?.FileNameStar ?? disposition?.FileName ?? "").Trim('"'));
                    if (string.IsNullOrWhiteSpace(fileName))
                    {
                        fileName = "report.xls";
                    }

                    var file = Path.Combine(FileSystem.CacheDirectory, fileName);
                    // File.Create overwrites an earlier report with the same name.
                    using (var fs = File.Create(file))
                    {
                        await response.Content.CopyToAsync(fs);
                        await fs.FlushAsync();
                    }

                    await Launcher.OpenAsync(new OpenFileRequest
                    {
                        File = new ReadOnlyFile(file)
                    });
                }
                catch (Exception ex)
                {
                    Helpers.EventHelper.LogEvent("OpenFile", "error", ex.Message);
                    // Any failure in download, save or open is logged and reported to the user
                    // with an alert.
                    await DisplayAlert("خطا", "امکان نمایش فایل اکسل در دستگاه شما وجود ندارد", "بستن");
                }
            }
            else
            {
                // Other file links, such as PDFs, go straight to the OS launcher.
                await Launcher.OpenAsync(uri);
            }
        }


        async void Wc_DownloadFileCompleted(object sender, AsyncCompletedEventArgs e)
        {
            try
            {
                // Opens report.xls from the Documents folder; if that fails, the same alert as
                // OpenFile is shown.
                await Launcher.OpenAsync(Path.Combine(System.Environment.GetFolderPath(System.Environment.SpecialFolder.MyDocuments), $"report.xls"));
            }
            catch
            {
                await DisplayAlert("خطا", "امکان نمایش فایل اکسل در دستگاه شما وجود ندارد", "بستن");
            }
        }



        private async void hsWebView_OnNavigationCompleted(object sender, WebNavigatedEventArgs e)
        {
            // A repeated completion for the same URL is ignored while the view is not loaded.
            if (hsWebView.IsLoaded == false && last_request_c_url == e?.Url)
                return;

            // A cancelled refresh on the report page also starts a capture; it is not awaited, and
            // is_capture_running prevents overlapping captures.
            if (hsWebView.IsLoaded == true && e?.Result == WebNavigationResult.Cancel && e?.NavigationEvent == WebNavigationEvent.Refresh && last_request_c_url?.Contains("/billing/report") == true)
            {
                _ = PrintReport();
            }

            // tel: and mailto: links are handed to the OS dialer or mail app.
            if (e.Url.StartsWith("tel:") || e.Url.StartsWith("mailto:"))
            {
                await Launcher.OpenAsync(e.Url);
            }
            else
            {
                // Listen to SMS events and pass to VR Web
                if (last_request_c_url?.StartsWith(app_domain_url + "auth") == true)
                {
                    CommonServices.ListenToSmsRetriever();

                    // Set navigation flag to grab token from browser cookies
                    is_last_auth_page = true;
                }
                last_request_c_url = e.Url;

                // Pages ending in #location or map=true ask for location, and #record asks for
                // recording permission.
                if (e != null && (e.Url.EndsWith("#location") || e.Url.EndsWith("map=true")))
                {
                    await Service.CheckAndRequestLocationPermission();
                }
                else if (e != null && e.Url.EndsWith("#location"))
                {
                    await Service.CheckAndRequestLocationPermission();
                }
                else if (e != null && e.Url.EndsWith("#record"))
                {
                    await Service.CheckAndRequestRecordPermission();
                }
                else if (IsFileRequest(e.Url))
                {
                    await OpenFile(e.Url);
                }
                else if (is_last_auth_page)
                {
                    // Extract access token from browser and save it
                    string access_token = null;
                    // Cookies come back as one string split on ';'. The first entry containing
                    // "token=" and longer than 8 characters wins, so any cookie whose name ends in
                    // "token" matches.
                    var cookies = await hsWebView.EvaluateJavaScriptAsync("document.cookie");
                    if (!string.IsNullOrEmpty(cookies))
                    {
                        var cookieArray = cookies.Split(';');
                        if (cookieArray.Count() > 0)
                            foreach (var item in cookieArray)
                            {
                                if (item.Contains("token="))
                                    if (item.Length > 8)
                                    {
                                        access_token = item;
                                        break;
                                    }
                            }
                    }
                    if (!string.IsNullOrEmpty(access_token))
                    {
                        try
                        {
                            // The value after the first '=' is taken, e.g. " token=abc" gives
                            // "abc".
                            var oauth_token = access_token.Split('=')[1];
                            // The token is broadcast for storage and also passed straight to
                            // GetHamyarInfo, so the fetch does not depend on the stored copy.
                            Service.Notify(Helpers.Events.UpdateOAuth, oauth_token ?? "");
                            _ = Task.Factory.StartNew(() => GetHamyarInfo(oauth_token));
                            Helpers.EventHelper.LogEvent("login_success");
                        }
                        catch (Exception ex)
                        {
                            Helpers.EventHelper.LogEvent("GetHamyarToken", "error", ex.Message);
                        }
                    }
                    // The flag is cleared whether or not a token was found, so cookies are read
                    // once per pass through auth.
                    is_last_auth_page = false;
                    access_token = null;
                }

            }


        }

        /// <summary>
        /// Check if current page is service report page
        /// </summary>
        bool IsSignalPage(string uri)
        {
            // Any URL containing "/signal/" counts; null returns false.
            return uri?.Contains("/signal/") ?? false;
        }

        /// <summary>
        /// On special Pdf links, videos and ... open with external apps
        /// </summary>
        bool IsFileRequest(string uri)
        {
            if (!string.IsNullOrEmpty(uri))
            {
                // Case-insensitive: ".pdf" anywhere in the URL, or the wallet-export fragment.
                if (uri.ToLower().Contains(".pdf")
                    || uri.ToLower().Contains("#exportwallet&period="))
                {
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// Hide navigation bar on some pages before capturing screen shot
        /// </summary>
        async void hsWebView_OnContentLoaded(object sender, EventArgs e)
        {
            // A finished load of the report page starts the capture-and-share flow.
            if (last_request_c_url?.Contains("/billing/report") == true)
            {
                await PrintReport();
            }
        }

        async Task PrintReport()
        {
            // Capture report page and share as image
            if (!is_capture_running)
            {
                // The flag is set before the first await, so a second trigger during the delay or
                // capture does nothing.
                is_capture_running = true;
                // Waits 3.5 s before changing the page, then hides the headerWrapper element so it
                // is not in the screenshot, and shows it again after sharing.
                await Task.Delay(3500);
                await hsWebView.EvaluateJavaScriptAsync("document.getElementById(\"headerWrapper\").style.visibility = \"hidden\";");
                await CaptureShareBilling();
                await hsWebView.EvaluateJavaScriptAsync("document.getElementById(\"headerWrapper\").style.visibility = \"visible\";");
                is_capture_running = false;
            }
        }
    }
}
