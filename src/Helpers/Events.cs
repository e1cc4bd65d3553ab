namespace hamyar.Helpers;

/// <summary>
/// Message names, the tokens of the messages sent on WeakReferenceMessenger
/// </summary>
public static class Events
{
    public const string DeepLink = "DeepLink";
    public const string Camera = "Camera";
    public const string StoragePermission = "StoragePermission";
    public const string StorageAndCamera = "StorageAndCamera";
    public const string SmsRecieved = "SmsRecieved";
    public const string UpdatePush = "UpdatePush";
    public const string UpdateOAuth = "UpdateOAuth";
    public const string UpdateApp = "UpdateApp";
}
