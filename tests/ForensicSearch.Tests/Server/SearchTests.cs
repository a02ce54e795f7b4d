using System.Text.Json;
using FssServer;
using Ixdalin.Dralevo.ForensicSearch.Common.Models;
using Ixdalin.Dralevo.ForensicSearch.GenetecPlugin.Common;
using Camera = Ixdalin.Dralevo.ForensicSearch.Common.Models.Camera;

namespace ForensicSearch.Tests.Server;

/// <summary>
/// The config and IVA searches as a client runs them: its query (the filter JSON of Ixdalin.Dralevo.ForensicSearch.Common's query data) reaches the
/// role, which has the forensic search server stand-in (in this process, on a free loopback port) play the role's
/// own RTSP replay of the archive, and answers from what comes back.
/// </summary>
[Collection(ServerCollection.Name)]
public sealed class SearchTests : IDisposable
{
    private static readonly Camera Entrance = new(LoadedRole.Entrance, "Entrance", string.Empty, null, null, null, null);
    private static readonly Camera Parking = new(LoadedRole.Parking, "Parking", string.Empty, null, null, null, null);
    private static readonly Camera LoadingBay = new(LoadedRole.LoadingBay, "Loading bay", string.Empty, null, null, null, null);
    private static readonly DateTime From = new(2025, 6, 2, 10, 0, 0, DateTimeKind.Utc);
    private static readonly DateTime To = new(2025, 6, 2, 10, 10, 0, DateTimeKind.Utc);
    private static readonly TimeSpan Patience = TimeSpan.FromSeconds(15);

    private readonly FssLog log = new();
    private readonly ForensicSearchServer fss;
    private readonly LoadedRole role;

    public SearchTests()
    {
        this.fss = new ForensicSearchServer(0, this.log);
        this.fss.Start();
        this.role = new LoadedRole(fssPort: this.fss.Port);
    }

    public void Dispose()
    {
        this.log.Released.Set();
        this.role.Dispose();
        this.fss.Dispose();
    }

    [Fact]
    public void ConfigQueryAnswersTheConfigurationEachCameraRecorded()
    {
        var configs = this.Configs(Entrance, Parking);

        Assert.Equal([Entrance, Parking], configs.Select(c => c.Camera).OrderBy(c => c.Name));
        // Parking carries its configuration only in its first 70 s: the search steps back to it.
        Assert.All(configs, c => Assert.Contains("//@Task", c.RuleEngineScript));
        Assert.All(configs, c => Assert.Contains(c.ViprocConfig, b => b != 0));
    }

    [Fact]
    public async Task IvaQueryWithThatConfigurationGivesItsEventsToPollingThenCompletes()
    {
        var configs = this.Configs(Entrance, Parking);
        this.log.Released.Reset();

        var (_, queryId, answer) = this.role.BeginQuery(Constants.ForensicIvaQuery, Iva(configs));
        var polled = new List<IvaEvent>();
        var progress = 0.0;
        var until = DateTime.UtcNow + Patience;
        // The stand-in holds each search before it finishes, so every event is polled while the query still runs.
        while (polled.Count < 9 && DateTime.UtcNow < until)
        {
            if (this.role.Query(Constants.PollingQuery, JsonSerializer.Serialize(queryId)) is { Data.Rows.Count: 1 } poll)
            {
                var data = LoadedRole.Row<PollingData>(poll);
                polled.AddRange(data.IvaEvents);
                progress = data.Progress ?? 0;
            }

            await Task.Delay(50);
        }

        this.log.Released.Set();
        var completed = await answer.WaitAsync(Patience);

        Assert.True(completed.Success, completed.ErrorDetails);
        var results = LoadedRole.Rows<IvaEvent>(completed);
        Assert.Equal(9, results.Count);
        Assert.Equal(4, results.Count(e => e.Camera == Entrance));
        Assert.Equal(results.ToHashSet(), polled.ToHashSet());
        Assert.InRange(progress, 0.01, 1);
        Assert.All(results, e => Assert.False(string.IsNullOrEmpty(e.Rule.Name)));
        // Once completed, nothing is kept for the query.
        Assert.Equal(0, this.role.Query(Constants.PollingQuery, JsonSerializer.Serialize(queryId)).Data.Rows.Count);
    }

    [Fact]
    public async Task CancellingTheIvaQueryCancelsTheRunningSearchOnTheServer()
    {
        var configs = this.Configs(Entrance);
        this.log.Released.Reset();
        var (messageId, queryId, answer) = this.role.BeginQuery(Constants.ForensicIvaQuery, Iva(configs));
        // The server has the search: the role runs it, and the stand-in holds it before it finishes.
        Assert.True(this.log.WaitFor(": IVA "), "The search did not start");

        Assert.True(this.role.Client.ReportManager.CancelQuery(messageId));

        Assert.True(this.log.WaitFor(": cancel"), "Search.Cancel did not reach the server");
        this.log.Released.Set();
        // The host ends the client's query at once.
        await Assert.ThrowsAnyAsync<OperationCanceledException>(() => answer.WaitAsync(Patience));
        Assert.True(SpinWait.SpinUntil(
            () => this.role.Query(Constants.PollingQuery, JsonSerializer.Serialize(queryId)).Data.Rows.Count == 0, Patience),
            "The search kept running");
    }

    [Fact]
    public void CameraWithoutRecordingGivesMissingData()
    {
        var error = Error(this.role.Query(Constants.ConfigQuery, Config(LoadingBay)));

        Assert.Equal(ErrorType.MissingData, error.ErrorType);
        Assert.Equal([LoadingBay], error.AffectedCameras);
    }

    [Fact]
    public void ErrorOfTheServerGivesSearchError()
    {
        // A script without a task: the server refuses the IVA search.
        var error = Error(this.role.Query(Constants.ForensicIvaQuery, Iva([new CameraConfig(Entrance, string.Empty, [1], null)])));

        Assert.Equal(ErrorType.SearchError, error.ErrorType);
        Assert.Equal([Entrance], error.AffectedCameras);
    }

    [Fact]
    public void StoppedServerGivesFssNotReachable()
    {
        this.fss.Dispose();

        var error = Error(this.role.Query(Constants.ConfigQuery, Config(Entrance)));

        Assert.Equal(ErrorType.FssNotReachable, error.ErrorType);
        Assert.Empty(error.AffectedCameras);
    }

    /// <summary>The filter JSON of a config query, as the client builds it (Ixdalin.Dralevo.ForensicSearch.Common DefaultQueryDataBuilder).</summary>
    private static string Config(params Camera[] cameras) => JsonSerializer.Serialize(new ForensicConfigQueryData(cameras, From, To));

    /// <summary>The filter JSON of an IVA query with these configurations, as the client builds it.</summary>
    private static string Iva(IEnumerable<CameraConfig> configs) =>
        JsonSerializer.Serialize(new ForensicIvaQueryData(configs.Select(c => c.Camera).ToList(), From, To, configs.ToDictionary(c => c.Camera.Id)));

    /// <summary>The error a failed query answers.</summary>
    private static ErrorData Error(Genetec.Sdk.Queries.QueryCompletedEventArgs answer)
    {
        Assert.False(answer.Success);
        return JsonSerializer.Deserialize<ErrorData>(answer.ErrorDetails!)!;
    }

    /// <summary>The configurations a config query answers for the cameras.</summary>
    private List<CameraConfig> Configs(params Camera[] cameras)
    {
        var answer = this.role.Query(Constants.ConfigQuery, Config(cameras));
        Assert.True(answer.Success, answer.ErrorDetails);
        return LoadedRole.Rows<CameraConfig>(answer);
    }
}
