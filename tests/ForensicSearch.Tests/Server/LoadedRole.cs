using System.Data;
using System.Net;
using System.Net.Sockets;
using System.Reflection;
using System.Text.Json;
using System.Text.Json.Nodes;
using Genetec.Sdk;
using Genetec.Sdk.Plugin;
using Genetec.Sdk.Queries;
using Ixdalin.Dralevo.ForensicSearch.Common.Models;
using Ixdalin.Dralevo.ForensicSearch.GenetecPlugin.Common;
using Ixdalin.Dralevo.ForensicSearch.GenetecPlugin.Server;
using Microsoft.Extensions.Hosting;
using Camera = Ixdalin.Dralevo.ForensicSearch.Common.Models.Camera;

namespace ForensicSearch.Tests.Server;

/// <summary>The tests that load the role run one at a time: the ports reach the role through environment variables.</summary>
[CollectionDefinition(Name, DisableParallelization = true)]
public sealed class ServerCollection
{
    public const string Name = "Server role";
}

/// <summary>
/// The server role (ServerPlugin) loaded into the stand-in host as the host loads it, with the data file
/// examples/data/archive.json, a SQLite file of its own and free loopback ports (FSS_BIND_PORT, FSS_RTSP_PORT),
/// plus a client engine to query it. Dispose unloads the role and deletes the database file.
/// </summary>
public sealed class LoadedRole : IDisposable
{
    public static readonly Guid Entrance = new("0b1c2d3e-4f5a-4b6c-8d7e-9f0a1b2c3d11");
    public static readonly Guid Parking = new("1c2d3e4f-5a6b-4c7d-9e8f-0a1b2c3d4e21");
    public static readonly Guid LoadingBay = new("2d3e4f5a-6b7c-4d8e-8f9a-1b2c3d4e5f31");

    /// <param name="rtspPort">The RTSP metadata server's port; a free one when null.</param>
    /// <param name="fssPort">The port where the role looks for the forensic search server; a free one when null.</param>
    /// <param name="dataFile">The host's data file; <see cref="DataFile"/> when null.</param>
    public LoadedRole(int? rtspPort = null, int? fssPort = null, string? dataFile = null)
    {
        this.RtspPort = rtspPort ?? FreePort();
        this.FssPort = fssPort ?? FreePort();
        this.DatabaseFile = Path.Combine(Path.GetTempPath(), $"server-role-{Guid.NewGuid():N}.db");
        Environment.SetEnvironmentVariable("FSS_RTSP_PORT", this.RtspPort.ToString());
        Environment.SetEnvironmentVariable("FSS_BIND_PORT", this.FssPort.ToString());
        this.Host = new PluginHost(dataFile ?? DataFile, this.DatabaseFile);
        this.Plugin = new ServerPlugin();
        this.Host.Load(this.Plugin);
        this.Client = this.Host.CreateClientEngine();
    }

    /// <summary>examples/data/archive.json of this checkout.</summary>
    public static string DataFile { get; } = FindDataFile();

    /// <summary>
    /// The role on a copy of <see cref="DataFile"/> whose recordings run one frame a second from <paramref name="first"/>,
    /// 40 s before now, and whose role stores Entrance (CamerasToStore, as the role configuration page writes it). The
    /// parser's first pass, at start, reads the minute before.
    /// </summary>
    public static LoadedRole WithRecentRecordings(out DateTime first)
    {
        var now = DateTime.UtcNow;
        first = new DateTime(now.Ticks - now.Ticks % TimeSpan.TicksPerSecond, DateTimeKind.Utc).AddSeconds(-40);
        var data = JsonNode.Parse(File.ReadAllText(DataFile))!;
        foreach (var camera in new[] { Entrance, Parking })
        {
            var frames = Recording(data, camera);
            for (var i = 0; i < frames.Count; i++)
            {
                frames[i]!["time"] = first.AddSeconds(i);
            }
        }

        data["roles"]!.AsArray().First(r => r!["type"]!.GetValue<string>() == "Plugin")!["specificConfiguration"] =
            JsonSerializer.Serialize(new PluginConfig(new Version(1, 0), Constants.ServerClientCommunicationVersion,
                [new Camera(Entrance, "Entrance", string.Empty, null, null, null, null)]));
        var file = Path.Combine(Path.GetTempPath(), $"archive-{Guid.NewGuid():N}.json");
        File.WriteAllText(file, data.ToJsonString());
        try
        {
            return new LoadedRole(dataFile: file);
        }
        finally
        {
            File.Delete(file);
        }
    }

    /// <summary>The frames (time, VCD data) that <see cref="DataFile"/> records for the camera.</summary>
    public static List<(DateTime Time, byte[] Data)> Frames(Guid camera) =>
        [.. Recording(JsonNode.Parse(File.ReadAllText(DataFile))!, camera)
            .Select(f => (f!["time"]!.GetValue<DateTime>(), Convert.FromBase64String(f["data"]!.GetValue<string>())))];

    public PluginHost Host { get; }

    public ServerPlugin Plugin { get; }

    /// <summary>A client's engine on the same host.</summary>
    public IEngine Client { get; }

    public int RtspPort { get; }

    public int FssPort { get; }

    public string DatabaseFile { get; }

    /// <summary>The role's own services (its generic host), e.g. to reach what a search would feed.</summary>
    public IServiceProvider Services =>
        ((IHost)typeof(ServerPlugin).GetField("host", BindingFlags.Instance | BindingFlags.NonPublic)!.GetValue(this.Plugin)!).Services;

    /// <summary>Starts a custom query of the client; the task completes with its answer.</summary>
    public (int MessageId, Guid QueryId, Task<QueryCompletedEventArgs> Answer) BeginQuery(Guid reportId, string? filterData = null, params Guid[] cameras)
    {
        var query = (CustomQuery)this.Client.ReportManager.CreateReportQuery(ReportType.Custom);
        query.CustomReportId = reportId;
        query.FilterData = filterData;
        query.QueryEntities.AddRange(cameras);
        var result = (ReportQueryAsyncResult)query.BeginQuery(null, null);
        return (result.MessageId, query.QueryId, Task.Run(() => query.EndQuery(result)));
    }

    /// <summary>Runs a custom query of the client and returns its answer (at most 20 s).</summary>
    public QueryCompletedEventArgs Query(Guid reportId, string? filterData = null, params Guid[] cameras)
    {
        var answer = this.BeginQuery(reportId, filterData, cameras).Answer;
        Assert.True(answer.Wait(TimeSpan.FromSeconds(20)), "The query did not complete");
        return answer.Result;
    }

    /// <summary>The JSON of the "data" column of row <paramref name="index"/>, read as <typeparamref name="T"/>.</summary>
    public static T Row<T>(QueryCompletedEventArgs answer, int index = 0) =>
        JsonSerializer.Deserialize<T>((string)answer.Data.Rows[index]["data"])!;

    /// <summary>Every row of the answer, read as <typeparamref name="T"/>.</summary>
    public static List<T> Rows<T>(QueryCompletedEventArgs answer) =>
        [.. Enumerable.Range(0, answer.Data.Rows.Count).Select(i => Row<T>(answer, i))];

    public Task<TResponse> RequestAsync<TRequest, TResponse>(TRequest request) =>
        this.Client.RequestManager.SendRequestAsync<TRequest, TResponse>(this.Host.RoleGuid, request);

    public static int FreePort()
    {
        var listener = new TcpListener(IPAddress.Loopback, 0);
        listener.Start();
        var port = ((IPEndPoint)listener.LocalEndpoint).Port;
        listener.Stop();
        return port;
    }

    public void Dispose()
    {
        this.Host.Dispose();
        Microsoft.Data.Sqlite.SqliteConnection.ClearAllPools();
        File.Delete(this.DatabaseFile);
    }

    private static JsonArray Recording(JsonNode data, Guid camera) =>
        data["recordings"]!.AsArray().First(r => r!["camera"]!.GetValue<Guid>() == camera)!["frames"]!.AsArray();

    /// <summary>Looks above the test's output folder, then above this source file.</summary>
    private static string FindDataFile([System.Runtime.CompilerServices.CallerFilePath] string source = "")
    {
        foreach (var start in new[] { AppContext.BaseDirectory, Path.GetDirectoryName(source)! })
        for (var dir = new DirectoryInfo(start); dir is not null; dir = dir.Parent)
        {
            var file = Path.Combine(dir.FullName, "examples", "data", "archive.json");
            if (File.Exists(file))
            {
                return file;
            }
        }

        throw new FileNotFoundException("examples/data/archive.json not found above " + AppContext.BaseDirectory);
    }
}
