using Android.Gms.Auth.Api.Phone;
using hamyar.Helpers;

namespace hamyar.Services;

public static class CommonServices
{
    /// <summary>
    /// Start Google Play services' SMS retriever; the code arrives on SmsReceiver (Platforms/Android)
    /// </summary>
    public static void ListenToSmsRetriever()
    {
        try
        {
            SmsRetriever.GetClient(Platform.CurrentActivity!).StartSmsRetriever();
        }
        catch (Exception ex)
        {
            EventHelper.LogEvent("ListenToSmsRetriever", "error", ex.Message);
        }
    }
}
