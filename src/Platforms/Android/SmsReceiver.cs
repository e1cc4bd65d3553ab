/*
 * Takes the first run of four to six digits from a retrieved SMS and sends it as an SmsRecieved
 * message; a failed status or a text without such digits sends nothing.
 */
using System.Text.RegularExpressions;
using Android.App;
using Android.Content;
using Android.Gms.Auth.Api.Phone;
using Android.Gms.Common.Apis;
using hamyar.Helpers;

namespace hamyar;

/// <summary>
/// Receives the SMS that the SMS retriever (CommonServices.ListenToSmsRetriever) waits for and hands on its code
/// </summary>
[BroadcastReceiver(Enabled = true, Exported = true, Permission = "com.google.android.gms.auth.api.phone.permission.SEND")]
[IntentFilter(new[] { SmsRetriever.SmsRetrievedAction })]
public class SmsReceiver : BroadcastReceiver
{
    public override void OnReceive(Context? context, Intent? intent)
    {
        if (intent?.Extras?.Get(SmsRetriever.ExtraStatus) is not Statuses status || status.StatusCode != CommonStatusCodes.Success)
            return;

        // For example, "code 1234567" yields 123456, since the match stops at six digits.
        var code = Regex.Match(intent.Extras.GetString(SmsRetriever.ExtraSmsMessage) ?? "", @"\d{4,6}");
        if (code.Success)
            Utilities.Notify(Events.SmsRecieved, code.Value);
    }
}
