using Microsoft.Maui.Storage;
using Stubs;
using Xunit;

// One short test a job of ../shared/JOBS.md, through the app as the example host starts and drives it,
// then the rules the jobs rest on. The device (stored values, permissions) is shared, as on one phone.
public class JobTests
{
    /// <summary>
    /// The same address as MainPage's starting web view source, so URLs built on it belong to the
    /// site the page starts on.
    /// </summary>
    const string Site = "https://hamyar.altarix.com/";

    /// <summary>
    /// Runs the commands in order on one host and joins their lines; each Do returns only once the
    /// app's work has gone quiet.
    /// </summary>
    static List<string> Run(Host host, params string[] commands) => commands.SelectMany(host.Do).ToList();

    static Host LoggedIn(string token = "token-reza")
    {
        var host = new Host();
        Run(host, $"open {Site}auth", $"cookie lang=fa; token={token}", $"open {Site}hamyar/my-services");
        return host;
    }

    [Fact]
    public void Start_shows_the_site_online_and_the_error_page_offline()
    {
        var online = new Host().Started;
        // The first start line names the first page shown; online, the web view's source is then
        // Site.
        Assert.Equal("page: MainPage", online[0]);
        Assert.Contains($"source: {Site}", online);
        Assert.Equal("page: ErrorPage", new Host(online: false).Started[0]);
    }

    [Fact]
    public void Retry_opens_the_site_once_it_answers_and_stays_put_before()
    {
        var host = new Host(online: false);
        Assert.DoesNotContain("page: MainPage", host.Do("retry"));
        // Points the site address at another loopback port, so going online alone is expected not
        // to open MainPage.
        Preferences.Set("hs-site-url", "http://127.0.0.1:1/");
        Assert.DoesNotContain("page: MainPage", host.Do("online"));
        Preferences.Set("hs-site-url", ApiServer.Address);
        Assert.Contains("page: MainPage", host.Do("retry"));
    }

    [Fact]
    public void Share_links_share_the_hamyar_introduction()
    {
        var host = LoggedIn();
        // The share text is expected to hold the hamyar's name, score and service count for
        // token-reza, and the event carries the code taken from the signal/H1001 path.
        var shared = host.Do($"open {Site}signal/H1001#share|app");
        Assert.Contains(shared, l => l.StartsWith("share: معرفی همیار نیک‌کار") && l.Contains("“رضا احمدی”، با امتیاز 4.8 و 126 سرویس"));
        Assert.Contains("event: share_signal hamyar=H1001", shared);
        Assert.Contains(host.Do("open https://telegram.me/share/url?url=x"), l => l.StartsWith("launch: tg://msg_url?text=") && l.Contains("H1001"));
        Assert.Contains(host.Do("open whatsapp://send?text=x"), l => l.StartsWith("launch: whatsapp://send?text="));
        // A page other than a signal page is expected to share a different introduction and log
        // share_profile.
        Assert.Contains(host.Do($"open {Site}customer#share|x"), l => l.StartsWith("share: معرفی نیک‌کار"));
        Assert.Contains("event: share_profile", host.Do($"open {Site}customer#share|x"));
    }

    [Fact]
    public void Share_without_hamyar_info_gives_the_signal_link()
    {
        var host = LoggedIn("unknown");
        // Without hamyar info, the home page's share text is expected to end with the main site
        // address.
        Assert.Contains(host.Do($"open {Site}#share|app"), l => l.StartsWith("share: ") && l.EndsWith(" https://altarix.com"));
        Assert.Contains("api: GET /v1/hamyar/GetStatus bearer=unknown -> 401", host.Do($"open {Site}signal/H1002#share_tab"));
        // %7C is the escaped |, and the share is expected to end with that signal page's own URL.
        Assert.Contains(host.Do($"open {Site}signal/H1002#share%7Capp"), l => l.StartsWith("share: ") && l.EndsWith($" {Site}signal/H1002"));
    }

    [Fact]
    public void Wallet_export_opens_the_hamyars_transactions()
    {
        var opened = LoggedIn().Do($"open {Site}hamyar/wallet#ExportWallet&period=1");
        var file = opened.Single(l => l.StartsWith("launch: file ")).Substring("launch: file ".Length);
        Assert.EndsWith("wallet-H1001-1.xls", file);
        var sheet = File.ReadAllText(file);
        // The tab-separated rows are expected to hold a 450000 transaction but not the 300000 one
        // that falls outside one month.
        Assert.Contains("\t450000\t", sheet);
        Assert.DoesNotContain("\t300000\t", sheet);
    }

    [Fact]
    public void Wallet_export_with_an_unknown_token_shows_the_alert()
    {
        // A 401 on the export is expected to end in the Persian alert, with no file launched.
        var opened = LoggedIn("unknown").Do($"open {Site}hamyar/wallet#ExportWallet&period=3");
        Assert.Contains("api: GET /v1/hamyar/ExportWalletTransactions?period=3 bearer=unknown -> 401", opened);
        Assert.Contains("alert: خطا | امکان نمایش فایل اکسل در دستگاه شما وجود ندارد | بستن", opened);
        Assert.DoesNotContain(opened, l => l.StartsWith("launch:"));
    }

    [Fact]
    public void Links_are_shared_opened_as_files_opened_outside_or_kept()
    {
        var host = new Host();
        // LinkedIn links are expected to be shared, while site files, other sites and tel: links
        // are launched outside the web view.
        Assert.Contains(host.Do("open https://www.linkedin.com/company/altarix"), l => l.StartsWith("share: "));
        Assert.Contains($"launch: {Site}files/guide.pdf", host.Do($"open {Site}files/guide.pdf"));
        Assert.Contains("launch: https://example.org/page", host.Do("open https://example.org/page"));
        Assert.Contains("launch: tel:+982100000000", host.Do("open tel:+982100000000"));
        // An ordinary site page is expected to stay in the web view, with no launch and no share.
        var kept = host.Do($"open {Site}hamyar/profile");
        Assert.DoesNotContain(kept, l => l.StartsWith("launch:") || l.StartsWith("share:"));
    }

    [Fact]
    public void Analytics_event_names_follow_the_track_rules()
    {
        // The expected names come from the path: / and - become _ and a numeric segment drops out
        // (billing/report/55 gives billing_report). Some segments become parameters instead
        // (signal/H1001 gives hamyar=H1001), level=2 adds order_level_2, a #tab_ fragment adds
        // _tab, and the root is home.
        var events = Run(new Host(), $"open {Site}hamyar/my-services/list", $"open {Site}billing/report/55", $"open {Site}signal/H1001",
            $"open {Site}service/cleaning", $"open {Site}order?level=2", $"open {Site}hamyar/profile#tab_info", $"open {Site}?ref=sms");
        Assert.Contains("event: hamyar_my_services_list", events);
        Assert.Contains("event: billing_report", events);
        Assert.Contains("event: signal hamyar=H1001", events);
        Assert.Contains("event: service category=cleaning", events);
        Assert.Contains("event: order_level_2 level=2", events);
        Assert.Contains("event: hamyar_profile_tab", events);
        Assert.Contains("event: home ref=sms", events);
    }

    [Fact]
    public void Login_stores_the_token_and_registers_the_device()
    {
        var host = new Host();
        // The cookie is set while on the auth page, so the login is expected only on the next
        // navigation.
        Run(host, $"open {Site}auth", "cookie lang=fa; token=token-reza");
        var login = host.Do($"open {Site}hamyar/my-services");
        Assert.Contains("script: document.cookie", login);
        Assert.Contains(login, l => l.StartsWith("stored: hs-oauth-token=token-reza"));
        Assert.Contains(login, l => l.StartsWith("api: POST /v1/logs?iid=") && l.Contains("bearer=token-reza -> 200 {\"pushToken\""));
        Assert.Contains("api: GET /v1/hamyar/GetStatus bearer=token-reza -> 200", login);
        Assert.Contains("event: login_success", login);
    }

    [Fact]
    public void Install_id_is_made_once_and_kept()
    {
        // Each new Host starts the app again, yet the logged Firebase user id is expected to match
        // and not be empty, so the install id outlives a start.
        static string UserId(Host host) => host.Started.Single(l => l.StartsWith("event: (user id "));
        Assert.Equal(UserId(new Host()), UserId(new Host()));
        Assert.DoesNotContain("event: (user id )", UserId(new Host()));
    }

    [Fact]
    public void Deep_links_show_the_mapped_page()
    {
        var host = new Host();
        // A link on another host is expected to map to my-services with its query kept; a
        // hamyar.altarix.com link keeps its path and query.
        Assert.Contains($"source: {Site}hamyar/my-services?tab=2", host.Do("link https://my.altarix.com/x?tab=2"));
        Assert.Contains($"source: {Site}order/77?level=1", host.Do("link https://hamyar.altarix.com/order/77?level=1"));
    }

    [Fact]
    public void Sms_code_is_typed_into_the_page()
    {
        var host = new Host();
        host.Do($"open {Site}auth");
        // Opening auth/verify after auth is expected to start the SMS retriever, and a received
        // code is written into a script run in the page.
        Assert.Contains("sms: retriever started", host.Do($"open {Site}auth/verify"));
        Assert.Contains(host.Do("sms 48213"), l => l.StartsWith("script: const code = \"48213\";"));
    }

    [Fact]
    public void Permissions_are_asked_for()
    {
        var host = new Host();
        // A map=true query asks for location and a #record fragment asks for the microphone.
        Assert.Contains("permission: LocationWhenInUse", host.Do($"open {Site}order?map=true"));
        Assert.Contains("permission: Microphone", host.Do($"open {Site}order/chat#record"));
        var storageAndCamera = host.Do("send StorageAndCamera");
        // Storage comes before camera because CheckAndRequestStorageAndCameraPermission awaits the
        // storage request first.
        Assert.Equal(["permission: StorageWrite", "permission: Camera"], storageAndCamera.Where(l => l.StartsWith("permission:")));
        // No permission line is expected right after both were requested; CheckAndRequest asks
        // only when the status isn't Granted.
        Assert.DoesNotContain(host.Do("send Camera").Concat(host.Do("send StoragePermission")), l => l.StartsWith("permission:"));
    }

    [Fact]
    public void Back_button_goes_back_leaves_a_deep_link_and_returns_to_the_last_url()
    {
        var host = new Host();
        host.Do($"open {Site}hamyar/profile");
        // Back from a site page is expected to lead to the home page, which logs home.
        Assert.Contains("event: home", host.Do("back"));
        Run(host, "link https://hamyar.altarix.com/order/5", "back", "back");
        Assert.Contains($"source: {Site}", host.Do("back"));
        // The host's refresh drops the current history entry before adding the new URL; back
        // afterwards is expected to give the wallet URL as the source.
        host.Do($"reload {Site}hamyar/wallet");
        Assert.Contains($"source: {Site}hamyar/wallet", host.Do("back"));
    }

    [Fact]
    public void Billing_report_is_shared_as_an_image_without_the_header()
    {
        var host = new Host();
        host.Do($"open {Site}billing/report/55");
        // A share fragment on a report reload is expected to hide headerWrapper, share a png, and
        // then run a last script that shows the header again.
        var report = host.Do($"reload {Site}billing/report/55#share|report");
        Assert.Contains("script: document.getElementById(\"headerWrapper\").style.visibility = \"hidden\";", report);
        Assert.Contains(report, l => l.StartsWith("share: اشتراک رسید خدمت | file ") && l.EndsWith(".png"));
        Assert.Equal("script: document.getElementById(\"headerWrapper\").style.visibility = \"visible\";", report.Last(l => l.StartsWith("script:")));
    }

    [Fact]
    public void Update_message_opens_the_store()
    {
        // An UpdateApp message carrying a store URL is expected to launch that URL.
        Assert.Contains("launch: market://details?id=com.altarix.hamyar", new Host().Do("send UpdateApp market://details?id=com.altarix.hamyar"));
    }

    [Fact]
    public void New_push_token_registers_the_device_again()
    {
        // The push command sets the stub's FCM token and sends UpdatePush. A new log post is
        // expected to carry it, and hs-push-token to be stored.
        var pushed = new Host().Do("push fcm-token-1");
        Assert.Contains(pushed, l => l.StartsWith("api: POST /v1/logs?iid=") && l.Contains("\"pushToken\":\"fcm-token-1\""));
        Assert.Contains(pushed, l => l.StartsWith("stored: hs-push-token=fcm-token-1"));
    }

    [Fact]
    public void Android_web_view_is_set_up()
    {
        // Host builds these start lines by reflecting over the web view's settings and cookie
        // manager, so each setting is searched as Name=Value text.
        var started = string.Join("\n", new Host().Started);
        foreach (var setting in new[] { "JavaScriptEnabled=True", "DomStorageEnabled=True", "GeolocationEnabled=True", "CacheMode=NoCache",
                     "AcceptCookie=True", "AcceptThirdPartyCookies=True", "SoftInputMode=AdjustResize" })
            Assert.Contains(setting, started);
    }
}
