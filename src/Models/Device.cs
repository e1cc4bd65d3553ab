/*
 * The client's install and app identity, sent as ApiRequest.ClientDevice.
 */
namespace hamyar.Models;

public class Device
{
    public string? InstallId { get; set; }
    public string? AppName { get; set; }
    public string? AppVersion { get; set; }
    public string? Version { get; set; }
}
