// The host's part for the server role: loads ServerPlugin into the stand-in host (stubs/Genetec.Sdk) with a data file
// (default examples/data/archive.json), starts it, and takes one command a line on standard input:
//   query <Version|State|Polling|Config|ForensicIva|DatabaseAvailableAttribute|DatabaseAttribute|<guid>> [filter json]
//   request <Save|Load|GetKeys|Delete|LprConfig> <json>
//   cancel <message id>
//   change-config <json>      (another client changes the role's SpecificConfiguration)
//   cleanup <threshold> <days> (the host's database cleanup, e.g. cleanup Regular 1)
//   quit
// Each answer is printed as the client gets it: the rows, then the completion.
using System.Data;
using System.Text.Json;
using Genetec.Sdk;
using Genetec.Sdk.Entities;
using Genetec.Sdk.Plugin;
using Genetec.Sdk.Queries;
using Ixdalin.Dralevo.ForensicSearch.Common.Models;
using Ixdalin.Dralevo.ForensicSearch.GenetecPlugin.Common;
using Ixdalin.Dralevo.ForensicSearch.GenetecPlugin.Server;

// The role's own console log (the generic host's) goes to standard error, beside the host's log.
Environment.SetEnvironmentVariable("Logging__Console__LogToStandardErrorThreshold", "Trace");

var printOptions = new JsonSerializerOptions { IncludeFields = true };
using var host = new PluginHost(args.FirstOrDefault() ?? "examples/data/archive.json");
host.Load(new ServerPlugin());
Console.WriteLine($"role {host.RoleGuid}: {host.State?.Message} (error: {host.State?.IsError})");
var client = host.CreateClientEngine();

var requests = new Dictionary<string, Func<string, Task<object?>>>(StringComparer.OrdinalIgnoreCase)
{
    ["Save"] = json => Send<SaveRequest, SaveResponse>(json),
    ["Load"] = json => Send<LoadRequest, LoadResponse>(json),
    ["GetKeys"] = json => Send<GetKeysRequest, GetKeysResponse>(json),
    ["Delete"] = json => Send<DeleteRequest, DeleteResponse>(json),
    ["LprConfig"] = json => Send<LprConfigData, LprConfigResult>(json),
};

string? line;
while ((line = Console.ReadLine()) is not null)
{
    var parts = line.Trim().Split(' ', 3, StringSplitOptions.RemoveEmptyEntries);
    try
    {
        switch (parts.FirstOrDefault()?.ToLowerInvariant())
        {
            case null:
                break;
            case "quit":
                return;
            case "query" when parts.Length > 1:
                StartQuery(parts[1], parts.Length > 2 ? parts[2] : null);
                break;
            case "request" when parts.Length > 2 && requests.TryGetValue(parts[1], out var send):
                Console.WriteLine($"response: {JsonSerializer.Serialize(await send(parts[2]), printOptions)}");
                break;
            case "cancel" when parts.Length > 1:
                Console.WriteLine($"[{parts[1]}] cancel: {client.ReportManager.CancelQuery(int.Parse(parts[1]))}");
                break;
            case "change-config" when parts.Length > 1:
                client.GetEntity<Role>(host.RoleGuid)!.SpecificConfiguration = line.Trim()["change-config".Length..].Trim();
                Console.WriteLine("configuration changed");
                break;
            case "cleanup" when parts.Length > 2:
                host.CleanUpDatabase(parts[1], int.Parse(parts[2]));
                Console.WriteLine("cleanup done");
                break;
            default:
                Console.WriteLine("commands: query <name|guid> [filter json], request <Save|Load|GetKeys|Delete|LprConfig> <json>, cancel <message id>, change-config <json>, cleanup <threshold> <days>, quit");
                break;
        }
    }
    catch (Exception ex)
    {
        Console.WriteLine($"failed: {ex.GetType().Name}: {ex.Message}");
    }
}

// Sends the custom query; its answer is printed when it completes, so searches can run while other commands come.
void StartQuery(string report, string? filter)
{
    var id = Guid.TryParse(report, out var guid)
        ? guid
        : (Guid)typeof(Constants).GetField(report + "Query", System.Reflection.BindingFlags.IgnoreCase | System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.Static)!.GetValue(null)!;
    var query = (CustomQuery)client.ReportManager.CreateReportQuery(ReportType.Custom);
    query.CustomReportId = id;
    query.FilterData = filter;
    var asyncResult = (ReportQueryAsyncResult)query.BeginQuery(null, null);
    Console.WriteLine($"[{asyncResult.MessageId}] query {report} sent, query id {query.QueryId}");
    _ = Task.Run(() =>
    {
        try
        {
            var result = query.EndQuery(asyncResult);
            foreach (DataRow row in result.Data.Rows)
            {
                Console.WriteLine($"[{asyncResult.MessageId}] row: {string.Join(" | ", row.ItemArray)}");
            }

            Console.WriteLine($"[{asyncResult.MessageId}] completed: success {result.Success}, {result.Error}, {result.ErrorDetails}");
        }
        catch (Exception ex)
        {
            Console.WriteLine($"[{asyncResult.MessageId}] {ex.GetType().Name}: {ex.Message}");
        }
    });
}

async Task<object?> Send<TRequest, TResponse>(string json) =>
    await client.RequestManager.SendRequestAsync<TRequest, TResponse>(host.RoleGuid, JsonSerializer.Deserialize<TRequest>(json)!);
