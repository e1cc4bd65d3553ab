namespace hamyar.Models;

/// <summary>
/// A request to the API: who asks and what
/// </summary>
public class ApiRequest<T>
{
    public string? RequestId { get; set; }
    public DateTime ClientDate { get; set; }
    public Device? ClientDevice { get; set; }
    public T? Data { get; set; }
}
