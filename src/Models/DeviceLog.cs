namespace hamyar.Models;

/// <summary>
/// The device and its push token, as the API's logs keep them
/// </summary>
public class DeviceLog
{
    public string? pushToken { get; set; }
    public string? appBuild { get; set; }
    public string? appVersion { get; set; }
    public string? appNamespace { get; set; }
    public string? model { get; set; }
    public string? oemName { get; set; }
    public int osApiLevel { get; set; }
    public string? osName { get; set; }
    public string? osBuild { get; set; }
    public string? osVersion { get; set; }
    public string? sdkName { get; set; }
    public string? screenSize { get; set; }
}
