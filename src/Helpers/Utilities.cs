using CommunityToolkit.Mvvm.Messaging;

namespace hamyar.Helpers;

public static class Utilities
{
    /// <summary>
    /// Whether this device can keep values in SecureStorage (Android 6.0, API 23, and later); else the app uses Preferences
    /// </summary>
    public static bool IsSupportedDevice()
    {
        return DeviceInfo.Version.Major >= 6;
    }

    public static Task<PermissionStatus> CheckAndRequestCameraPermission() => CheckAndRequest<Permissions.Camera>();

    public static Task<PermissionStatus> CheckAndRequestStoragePermission() => CheckAndRequest<Permissions.StorageWrite>();

    public static async Task<PermissionStatus> CheckAndRequestStorageAndCameraPermission()
    {
        await CheckAndRequestStoragePermission();
        return await CheckAndRequestCameraPermission();
    }

    public static Task<PermissionStatus> CheckAndRequestLocationPermission() => CheckAndRequest<Permissions.LocationWhenInUse>();

    public static Task<PermissionStatus> CheckAndRequestRecordPermission() => CheckAndRequest<Permissions.Microphone>();

    static async Task<PermissionStatus> CheckAndRequest<TPermission>() where TPermission : Permissions.BasePermission, new()
    {
        var status = await Permissions.CheckStatusAsync<TPermission>();
        if (status == PermissionStatus.Granted)
            return status;
        return await Permissions.RequestAsync<TPermission>();
    }

    /// <summary>
    /// Send a message to whoever registered for this event name
    /// </summary>
    public static void Notify<TMessage>(string eventName, TMessage message) where TMessage : class
    {
        WeakReferenceMessenger.Default.Send(message, eventName);
    }
}
