/*
 * Holds the hamyar's status as System.Text.Json reads it from the API; each property is bound to a
 * JSON name by its attribute and not by its own spelling.
 */
using System.Text.Json.Serialization;

namespace hamyar.Models;

/// <summary>
/// The hamyar's status, as hamyar/GetStatus gives it
/// </summary>
public class HamyarInfo
{
    [JsonPropertyName("hmayarCode")]
    public string? HamyarCode { get; set; }

    [JsonPropertyName("fullName")]
    public string? FullName { get; set; }

    [JsonPropertyName("grade")]
    public string? Grade { get; set; }

    [JsonPropertyName("score")]
    public double Score { get; set; }

    [JsonPropertyName("finishedRequestOrderCount")]
    public int FinishedRequestOrderCount { get; set; }

    [JsonPropertyName("masterSkill")]
    public string? MasterSkill { get; set; }

    [JsonPropertyName("refferLink")]
    public string? RefferLink { get; set; }
}
