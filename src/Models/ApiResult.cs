namespace hamyar.Models;

/// <summary>
/// An answer of the API
/// </summary>
public class ApiResult<T>
{
    public T? resultData { get; set; }
}
