using System.Data;
using System.Text.Json;
using Genetec.Sdk;
using Genetec.Sdk.Queries;
using Ixdalin.Dralevo.ForensicSearch.Common;
using Ixdalin.Dralevo.ForensicSearch.Common.Exceptions;
using Ixdalin.Dralevo.ForensicSearch.Common.Models;
using Ixdalin.Dralevo.ForensicSearch.Common.Services;
using Microsoft.Extensions.Logging;

namespace Ixdalin.Dralevo.ForensicSearch.GenetecPlugin.Common.Services;

/// <summary>
/// Runs the role's custom reports (Constants) through the engine's report manager: the query data goes as JSON in
/// FilterData, each answer row holds one JSON value in the "data" column. While a search runs, the Polling report
/// asks the role for its progress and the events found since the last poll.
/// </summary>
public sealed class GenetecQueryService(IEngine engine, ILogger<GenetecQueryService> logger) : IQueryService
{
    private static readonly TimeSpan PollingInterval = TimeSpan.FromMilliseconds(250);

    /// <summary>Message ids of the queries running; CancelQuery cancels them all.</summary>
    private readonly HashSet<int> running = [];

    /// <inheritdoc />
    public void CancelQuery()
    {
        int[] messageIds;
        lock (this.running)
        {
            messageIds = [.. this.running];
        }

        foreach (var messageId in messageIds)
        {
            logger.LogDebug("Cancelling query {MessageId}", messageId);
            engine.ReportManager.CancelQuery(messageId);
        }
    }

    /// <inheritdoc />
    public async Task<IReadOnlyCollection<IvaEvent>> GetIvaEventsAsync(DatabaseAttributeQueryData queryData, Action<ProgressEvent> onProgress) =>
        Rows<IvaEvent>(await this.RunAsync(Constants.DatabaseAttributeQuery, queryData, null, onProgress)).ToList();

    /// <inheritdoc />
    public async Task<IReadOnlyCollection<IvaEvent>> GetIvaEventsAsync(ForensicIvaQueryData queryData,
        Action<IEnumerable<IvaEvent>> onIntermediateEvents, Action<ProgressEvent> onProgress) =>
        Rows<IvaEvent>(await this.RunAsync(Constants.ForensicIvaQuery, queryData, onIntermediateEvents, onProgress)).ToList();

    /// <inheritdoc />
    public async Task<IEnumerable<CameraAndConfig>> GetConfigsAsync(ForensicConfigQueryData queryData, Action<ProgressEvent> onProgress) =>
        Rows<CameraConfig>(await this.RunAsync(Constants.ConfigQuery, queryData, null, onProgress))
            .Select(config => new CameraAndConfig(config.Camera, config))
            .ToList();

    /// <inheritdoc />
    public async Task<IDictionary<Category, IEnumerable<AttributeValue>>> GetAvailableAttributesAsync(DatabaseAvailableAttributeQueryData queryData) =>
        Rows<Dictionary<Category, List<AttributeValue>>>(await this.RunAsync(Constants.DatabaseAvailableAttributeQuery, queryData, null, null))
            .SelectMany(row => row)
            .GroupBy(entry => entry.Key, entry => entry.Value)
            .ToDictionary(g => g.Key, g => (IEnumerable<AttributeValue>)g.SelectMany(values => values).Distinct().ToList());

    /// <inheritdoc />
    public async Task<ServerState> GetServerStateAsync() =>
        Rows<ServerState>(await this.RunAsync(Constants.StateQuery, null, null, null)).Single();

    /// <inheritdoc />
    /// <remarks>
    /// The engine is logged on to one system, so every container gets the same answer: whether the system has the
    /// role and the role speaks this client's communication version.
    /// </remarks>
    public async Task<Dictionary<Container, bool>> GetCompatibilities(List<Container> containers)
    {
        ArgumentNullException.ThrowIfNull(containers);
        var compatible = false;
        if (GenetecTools.GetServerPluginRoles(engine).Count > 0)
        {
            var config = Rows<PluginConfig>(await this.RunAsync(Constants.VersionQuery, null, null, null)).Single();
            compatible = config.ServerClientCommunicationVersion == Constants.ServerClientCommunicationVersion;
            logger.LogInformation("Role version {Version}, communication version {CommunicationVersion}", config.Version, config.ServerClientCommunicationVersion);
        }

        return containers.Distinct().ToDictionary(c => c, _ => compatible);
    }

    private static IEnumerable<T> Rows<T>(QueryCompletedEventArgs answer) =>
        answer.Data.Columns.Contains(SharedReportData.DataFieldName)
            ? answer.Data.Rows.Cast<DataRow>().Select(row => JsonSerializer.Deserialize<T>((string)row[SharedReportData.DataFieldName])!)
            : [];

    /// <summary>
    /// Runs the report and returns its answer; with <paramref name="onProgress"/> it polls the role until the answer
    /// is complete. Continuations, and so the callbacks, run on the caller's synchronization context.
    /// </summary>
    private async Task<QueryCompletedEventArgs> RunAsync(Guid reportId, IQueryData? queryData,
        Action<IEnumerable<IvaEvent>>? onIntermediateEvents, Action<ProgressEvent>? onProgress)
    {
        var query = (CustomQuery)engine.ReportManager.CreateReportQuery(ReportType.Custom);
        query.CustomReportId = reportId;
        if (queryData is not null)
        {
            query.FilterData = JsonSerializer.Serialize(queryData, queryData.GetType());
            query.QueryEntities.AddRange(queryData.Cameras.Select(c => c.Id));
        }

        var started = (ReportQueryAsyncResult)query.BeginQuery(null, null);
        lock (this.running)
        {
            this.running.Add(started.MessageId);
        }

        try
        {
            var completion = Task.Factory.FromAsync(started, query.EndQuery);
            while (onProgress is not null && await Task.WhenAny(completion, Task.Delay(PollingInterval)) != completion)
            {
                var polled = Rows<PollingData>(await this.PollAsync(query.QueryId)).SingleOrDefault();
                if (polled?.Progress is double progress)
                {
                    onProgress(new ProgressEvent(progress));
                }

                if (onIntermediateEvents is not null && polled is { IvaEvents.Count: > 0 })
                {
                    onIntermediateEvents(polled.IvaEvents);
                }
            }

            var answer = await completion;
            if (!answer.Success)
            {
                logger.LogError("Query {MessageId} of report {ReportId} failed: {Error} {Details}", started.MessageId, reportId, answer.Error, answer.ErrorDetails);
                throw new ServerException(ReadErrors(answer.ErrorDetails));
            }

            onProgress?.Invoke(new ProgressEvent(1));
            return answer;
        }
        finally
        {
            lock (this.running)
            {
                this.running.Remove(started.MessageId);
            }
        }
    }

    private Task<QueryCompletedEventArgs> PollAsync(Guid queryId)
    {
        var poll = (CustomQuery)engine.ReportManager.CreateReportQuery(ReportType.Custom);
        poll.CustomReportId = Constants.PollingQuery;
        poll.FilterData = JsonSerializer.Serialize(queryId);
        return Task.Factory.FromAsync(poll.BeginQuery, poll.EndQuery, null);
    }

    /// <summary>The role sends its ErrorData as JSON in the error text; other texts (a role not running) carry none.</summary>
    private static ErrorData[]? ReadErrors(string? errorDetails)
    {
        try
        {
            return errorDetails is null ? null : [JsonSerializer.Deserialize<ErrorData>(errorDetails)!];
        }
        catch (JsonException)
        {
            return null;
        }
    }
}
