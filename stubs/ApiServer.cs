// Stand-in of the Hamyar API (api.altarix.com/v1/) and of the site's front page, on 127.0.0.1 at a port it picks.
// Every answer is computed from the request and hamyars.json: the hamyars, their tokens and wallet transactions.
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Text.Json;
using System.Text.Json.Nodes;

namespace Stubs;

public static class ApiServer
{
    static readonly Lazy<string> address = new(Start);
    static readonly string data = File.ReadAllText(Path.Combine(AppContext.BaseDirectory, "hamyars.json"));

    /// <summary>The server's address, as http://127.0.0.1:PORT/; started on first use</summary>
    public static string Address => address.Value;

    static string Start()
    {
        var probe = new TcpListener(IPAddress.Loopback, 0);
        probe.Start();
        var url = $"http://127.0.0.1:{((IPEndPoint)probe.LocalEndpoint).Port}/";
        probe.Stop();
        var listener = new HttpListener();
        listener.Prefixes.Add(url);
        listener.Start();
        _ = Task.Run(async () =>
        {
            while (true)
            {
                var context = await listener.GetContextAsync();
                _ = Task.Run(() => Answer(context));
            }
        });
        return url;
    }

    static void Answer(HttpListenerContext context)
    {
        var request = context.Request;
        var response = context.Response;
        var hamyars = JsonNode.Parse(data)!.AsArray();
        var token = request.Headers["Authorization"]?.Replace("Bearer ", "");
        var hamyar = hamyars.FirstOrDefault(h => token != "" && (string?)h!["token"] == token);
        string? body = null;
        string? note = null; // the export's file name, or the device log received
        response.StatusCode = 200;
        response.ContentType = "application/json";

        switch (request.Url!.AbsolutePath)
        {
            case "/":
                break;
            case "/v1/hamyar/GetStatus" when hamyar != null:
                var info = hamyar.DeepClone().AsObject();
                info.Remove("token");
                info.Remove("transactions");
                body = new JsonObject { ["resultData"] = info }.ToJsonString();
                break;
            case "/v1/hamyar/ExportWalletTransactions" when hamyar != null:
                var months = int.Parse(request.QueryString["period"]!);
                var rows = hamyar["transactions"]!.AsArray()
                    .Select(t => (date: DateTime.Today.AddDays(-(int)t!["daysAgo"]!), t))
                    .Where(row => row.date >= DateTime.Today.AddMonths(-months))
                    .Select(row => $"{row.date:yyyy-MM-dd}\t{row.t!["amount"]}\t{row.t["description"]}");
                body = string.Join("\n", rows.Prepend("date\tamount\tdescription")) + "\n";
                note = $"wallet-{hamyar["hmayarCode"]}-{months}.xls";
                response.ContentType = "application/vnd.ms-excel";
                response.AddHeader("Content-Disposition", $"attachment; filename=\"{note}\"");
                break;
            case "/v1/logs" when request.HttpMethod == "POST":
                var log = JsonNode.Parse(new StreamReader(request.InputStream).ReadToEnd())!;
                body = "{}";
                note = log["Data"]!.ToJsonString();
                break;
            default:
                response.StatusCode = request.Url.AbsolutePath.StartsWith("/v1/hamyar/") ? 401 : 404;
                break;
        }

        Recorded.Add("api", $"{request.HttpMethod} {request.Url.PathAndQuery} bearer={token} -> {response.StatusCode}{(note == null ? "" : " " + note)}");
        var bytes = Encoding.UTF8.GetBytes(body ?? "");
        response.OutputStream.Write(bytes);
        response.Close();
    }
}
