// Stand-in support: what the app asked of the device (launches, shares, toasts, alerts, permission requests,
// scripts run in the page, analytics events, values stored) and what the API stand-in received, one line each.
using System.Collections.Concurrent;

namespace Stubs;

public static class Recorded
{
    static readonly ConcurrentQueue<string> lines = new();

    public static void Add(string kind, object? text) =>
        lines.Enqueue($"{kind}: {text?.ToString()?.ReplaceLineEndings(" ")}");

    public static List<string> Take()
    {
        var taken = new List<string>();
        while (lines.TryDequeue(out var line))
            taken.Add(line);
        return taken;
    }
}
