/*
 * Runs config or IVA forensic searches for a set of cameras and reports results, progress,
 * completion and errors back through the client communicator. SearchAsync dispatches by search
 * type and maps failures to error messages. Each search type builds one search object per camera,
 * runs them concurrently under a linked cancellation source and disposes them when all have ended,
 * and a failure in one camera cancels the others. Progress from all cameras is kept in
 * m_progresses and reported as a single average, and recordings are located through the archive
 * communicator.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Ixdalin.Dralevo.ForensicSearch.Common;
using Ixdalin.Dralevo.ForensicSearch.Common.Extensions;
using Ixdalin.Dralevo.ForensicSearch.Common.Models;
using Ixdalin.Dralevo.ForensicSearch.GenetecPlugin.Server.Exceptions;
using Ixdalin.Dralevo.ForensicSearch.GenetecPlugin.Server.Extensions;
using Ixdalin.Dralevo.ForensicSearch.Infrastructure.ForensicSearch.Interfaces;
using Ixdalin.Dralevo.ForensicSearch.Infrastructure.ForensicSearch.Models;
using Ixdalin.Dralevo.FssClient;
using Microsoft.Extensions.Logging;
using Microsoft.Extensions.Options;

namespace Ixdalin.Dralevo.ForensicSearch.GenetecPlugin.Server;

internal sealed class FssSearchHandler : ISearchHandler
{
    /// <summary>
    /// Caps the total IVA events across all cameras of one search.
    /// </summary>
    private const int MaxNumIvaSearchEvents = 1000;
    /// <summary>
    /// Number of one-minute windows the config search steps back over; together with
    /// ConfigSearchStartOffset it gives a 15 minute lookback.
    /// </summary>
    private const int MaxTimesConfigSearch = 15;
    private static readonly string JsonRpcHost = "wss://127.0.0.1";
    private static readonly string JsonRpcPath = "/fss";
    private static readonly TimeSpan ConfigSearchStartOffset = TimeSpan.FromSeconds(-60);

    private readonly ILogger<FssSearchHandler> m_logger;
    private readonly IClientCommunicator m_clientCommunicator;
    private readonly IArchiveCommunicator m_archiveCommunicator;
    private readonly Uri m_jsonRpcUri;
    /// <summary>
    /// Latest progress per camera, written from search callbacks on different threads, so every
    /// access locks it.
    /// </summary>
    private readonly Dictionary<Camera, double> m_progresses = new();

    public FssSearchHandler(
        ILogger<FssSearchHandler> logger,
        IOptions<AppSettings> options,
        IClientCommunicator clientCommunicator,
        IArchiveCommunicator archiveCommunicator)
    {
        m_logger = logger;
        m_clientCommunicator = clientCommunicator;
        m_archiveCommunicator = archiveCommunicator;
        m_jsonRpcUri = new Uri($"{JsonRpcHost}:{options.Value.JsonRpcPort}{JsonRpcPath}");
    }

    public async Task SearchAsync(Source source, EnumSearchType type, QueryData data, CancellationToken cancellationToken)
    {
        try
        {
            switch (type)
            {
                case EnumSearchType.Config:
                    await ConfigSearchAsync(source, data, cancellationToken);
                    break;

                case EnumSearchType.IVA:
                    await IvaSearchAsync(source, data, cancellationToken);
                    break;

                default:
                    throw new NotSupportedException("Type not supported");
            }

            // Reached only when the selected search returns without throwing. Cancellation also
            // ends in SendFinished below, so the client gets a finish either way.
            m_clientCommunicator.SendFinished(source);
        }
        catch (AggregateException aggregateException)
        {
            // An FssException inside the aggregate takes priority over a ConnectionException, and
            // an aggregate with neither is rethrown to the caller.
            if (aggregateException.InnerExceptions.Where(x => x is FssException).Any())
            {
                FssException fssException = (FssException)aggregateException.InnerExceptions.Where(x => x is FssException).First();
                m_logger.LogError(aggregateException, "Received error response from FSS");
                m_clientCommunicator.SendError(source, new ErrorData(fssException.Camera.AsEnumerable(), ErrorType.SearchError));
            }
            else if (aggregateException.InnerExceptions.Where(x => x is ConnectionException).Any())
            {
                m_logger.LogError(aggregateException, "Search failed due to a connection problem");
                m_clientCommunicator.SendError(source, new ErrorData(Enumerable.Empty<Camera>(), ErrorType.FssNotReachable));
            }
            else
            {
                throw;
            }
        }
        catch (FssException ex)
        {
            m_logger.LogError(ex, "Received error response from FSS");
            m_clientCommunicator.SendError(source, new ErrorData(ex.Camera.AsEnumerable(), ErrorType.SearchError));
        }
        catch (ConnectionException ex)
        {
            m_logger.LogError(ex, "Search failed due to a connection problem");
            m_clientCommunicator.SendError(source, new ErrorData(Enumerable.Empty<Camera>(), ErrorType.FssNotReachable));
        }
        catch (MissingDataException ex)
        {
            m_logger.LogError(ex, "Search failed due to missing data");
            m_clientCommunicator.SendError(source, new ErrorData(ex.Camera.AsEnumerable(), ErrorType.MissingData));
        }
        catch (Exception ex) when (ex is TaskCanceledException or OperationCanceledException)
        {
            // Cancellation is not treated as an error: the client is told the search finished.
            m_logger.LogInformation(ex, "Finished canceling the search");
            m_clientCommunicator.SendFinished(source);
        }
    }

    private async Task ConfigSearchAsync(Source source, QueryData data, CancellationToken parentCancellationToken)
    {
        // The separate source lets a failing camera cancel every camera of this search without
        // cancelling the caller's token. Cancelling the caller's token still cancels this source
        // through the registration.
        CancellationTokenSource linkedCts = new();
        parentCancellationToken.Register(linkedCts.Cancel);

        List<Task> tasks = new();
        List<ConfigSearch> searches = new();
        try
        {
            foreach (var config in data.Configs)
            {
                var configSearch = new ConfigSearch(m_jsonRpcUri, linkedCts.Token);
                searches.Add(configSearch);
                // Awaiting here runs each camera's archive lookup in turn. The returned task is
                // that camera's running search, so searches overlap while lookups do not.
                var task = await StartConfigSearchForCameraAsync(configSearch, source, config.Camera, data.StartTimeUtc, data.EndTimeUtc, linkedCts);
                tasks.Add(task);
            }

            await Task.WhenAll(tasks);
        }
        catch
        {
            // Stop cameras that already started and wait for them before the searches are disposed.
            linkedCts.Cancel();
            try
            {
                await Task.WhenAll(tasks);
            }
            catch
            {
            }
            throw;
        }
        finally
        {
            // Runs after every started camera task has ended, either through WhenAll above or
            // through the wait in the catch.
            searches.ForEach(s => s.Dispose());
        }

        m_logger.LogTrace("Finished config search");
    }

    /// <summary>
    /// Returns a task of a task. The outer part finds the recording end, wires the handlers and
    /// registers the camera's progress. The inner task runs config search windows until a valid
    /// config is found or the window limit is reached.
    /// </summary>
    private async Task<Task> StartConfigSearchForCameraAsync(ConfigSearch search, Source source, Camera camera, DateTime startTimeUtc, DateTime endTimeUtc, CancellationTokenSource cancellationTokenSource)
    {
        var cancellationToken = cancellationTokenSource.Token;
        cancellationToken.ThrowIfCancellationRequested();

        // make sure we start at the latest vcd recording
        DateTime requestedHighestStartTimeUtc = new DateTime(Math.Min(startTimeUtc.Ticks, (endTimeUtc + ConfigSearchStartOffset.Multiply(MaxTimesConfigSearch)).Ticks), DateTimeKind.Utc);
        var endOfRecordingTimeUtc = await GetEndOfTrackWithinSpanAsync(camera, requestedHighestStartTimeUtc, endTimeUtc, cancellationToken);
        // Windows step back from whichever is earlier: the end of the last recording or the
        // requested end.
        DateTime endTime = new DateTime(Math.Min(endOfRecordingTimeUtc.Ticks, endTimeUtc.Ticks), DateTimeKind.Utc);

        m_logger.LogTrace("Starting config search for camera {CameraName} {CameraId}", camera.Name, camera.Id);
        Uri recordingUrl = m_archiveCommunicator.GetRtspUriFor(source.MessageId, camera.Id);
        CameraConfig? lastConfigFound = null;
        int numSearches = 0;
        // Every valid result overwrites lastConfigFound, so the last one raised during a window is
        // kept. Results after cancellation and configs failing IsConfigValid are ignored.
        search.ResultReceived += (r) =>
        {
            if (cancellationToken.IsCancellationRequested)
            {
                return;
            }
            CameraConfig config = r.ToCameraConfig(camera);
            if (!IsConfigValid(config))
            {
                m_logger.LogInformation("Received an invalid config");
                return;
            }
            lastConfigFound = config;
        };
        search.ProgressReceived += (p) => OnProgressReceived(source, camera, p, cancellationToken);

        lock (m_progresses)
        {
            // Dictionary.Add throws if the same camera is already present.
            m_progresses.Add(camera, 0);
        }

        return Task.Factory.StartNew(async () =>
        {
            try
            {
                int searchCount = 0;
                while (lastConfigFound is null)
                {
                    if(searchCount > 0)
                        m_logger.LogDebug("Extending Config Search for camera \"{CameraName}\" Try: {Count}", camera.Name, searchCount);
                    searchCount++;

                    cancellationToken.ThrowIfCancellationRequested();

                    // numSearches is tested before it is incremented, so counts 0 through 15 pass
                    // and at most 16 one-minute windows run. On giving up, the task ends without a
                    // result or a final progress of 1.
                    if (numSearches++ > MaxTimesConfigSearch)
                    {
                        m_logger.LogWarning("No config found within the last {Minutes} minutes", MaxTimesConfigSearch * Math.Abs(ConfigSearchStartOffset.TotalMinutes));
                        return;
                    }

                    // Example: with endTime 11:58 the window is 11:57 to 11:58, and the next try
                    // uses 11:56 to 11:57.
                    DateTime startTime = endTime + ConfigSearchStartOffset;
                    await search.StartAsync(recordingUrl, startTime, endTime, camera);

                    endTime = endTime + ConfigSearchStartOffset;
                }

                // A found config marks this camera complete in the averaged progress before the
                // config is sent.
                OnProgressReceived(source, camera, 1, cancellationToken);
                OnResultReceived(source, lastConfigFound);
            }
            catch (Exception) when (!cancellationTokenSource.IsCancellationRequested)
            {
                // A failure seen while the source is still uncancelled cancels it so the other
                // cameras stop. Failures after cancellation pass through unchanged.
                cancellationTokenSource.Cancel();
                throw;
            }
        }, cancellationToken, TaskCreationOptions.LongRunning, TaskScheduler.Default).Unwrap();
    }

    private async Task IvaSearchAsync(Source source, QueryData data, CancellationToken parentCancellationToken)
    {
        CancellationTokenSource linkedCts = new();
        parentCancellationToken.Register(linkedCts.Cancel);

        List<Task> tasks = new();
        List<IvaSearch> searches = new();
        int numIvaEvents = 0;
        try
        {
            foreach (CameraConfig config in data.Configs)
            {
                linkedCts.Token.ThrowIfCancellationRequested();
                Camera camera = config.Camera;
                m_logger.LogTrace("Starting IVA search for camera {CameraName} {CameraId}", camera.Name, camera.Id);
                // Built once per camera from its rule engine script and used by ToIvaEvent to map
                // rule ids in the results.
                Dictionary<int, Britetec.VidosLite.VcaScript.TaskInfo> ruleIdMapping = Britetec.VidosLite.VcaScript.GetVCATaskMapping(config.RuleEngineScript);
                Uri recordingUrl = m_archiveCommunicator.GetRtspUriFor(source.MessageId, camera.Id);

                IvaSearch search = new IvaSearch(m_jsonRpcUri, linkedCts.Token);
                searches.Add(search);
                search.ResultReceived += (r) =>
                {
                    foreach (IvaResult result in r)
                    {
                        if (linkedCts.Token.IsCancellationRequested)
                        {
                            return;
                        }

                        // numIvaEvents is shared by the handlers of all cameras. The event that
                        // brings it to 1001 is not sent and cancels every camera, while events
                        // sent earlier stay sent.
                        if (++numIvaEvents > MaxNumIvaSearchEvents)
                        {
                            m_logger.LogInformation("Max. number of events reached ({MaxEvents})! Canceling search!", MaxNumIvaSearchEvents);
                            linkedCts.Cancel();
                            return;
                        }

                        IvaEvent ivaEvent = result.ToIvaEvent(camera, ruleIdMapping);
                        // Each event reaches the client twice: as an intermediate result and as a
                        // result.
                        OnIntermediateResultReceived(source, ivaEvent);
                        OnResultReceived(source, ivaEvent);
                    }
                };
                search.ProgressReceived += (p) => OnProgressReceived(source, camera, p, linkedCts.Token);

                lock (m_progresses)
                {
                    m_progresses.Add(camera, 0);
                }

                var task = Task.Factory.StartNew(async () =>
                {
                    try
                    {
                        await search.StartAsync(recordingUrl, data.StartTimeUtc, data.EndTimeUtc, config.Camera, config.RuleEngineScript);
                    }
                    catch (Exception) when (!linkedCts.IsCancellationRequested)
                    {
                        linkedCts.Cancel();
                        throw;
                    }
                }, linkedCts.Token, TaskCreationOptions.LongRunning, TaskScheduler.Default).Unwrap();
                tasks.Add(task);
            }

            await Task.WhenAll(tasks);
        }
        finally
        {
            // Disposes every created search once all camera tasks complete or the loop throws.
            searches.ForEach(s => s.Dispose());
        }

        m_logger.LogTrace("Finished IVA search with {NumIvaEvents} events", numIvaEvents);
    }

    private void OnResultReceived(Source source, object result)
    {
        m_clientCommunicator.SendResult(source, result);
    }

    private void OnIntermediateResultReceived<T>(Source source, T result)
    {
        m_clientCommunicator.AddIntermediateResult<T>(source, result);
    }

    private void OnProgressReceived(Source source, Camera camera, double progress, CancellationToken cancellationToken)
    {
        // Updates that arrive after cancellation are dropped, so the reported progress stops
        // changing once the search is cancelled.
        if (cancellationToken.IsCancellationRequested)
        {
            return;
        }

        double averageProgress;
        lock (m_progresses)
        {
            m_progresses[camera] = progress;
            // Cameras that have not reported yet count as 0: with one camera at 0.5 and another at
            // 0, the client sees 0.25.
            averageProgress = m_progresses.Values.Average();
        }

        m_clientCommunicator.UpdateProgress(source, averageProgress);
    }

    private static bool IsConfigValid(CameraConfig config)
    {
        // A config is valid only with a non-empty rule engine script and at least one non-zero
        // byte in ViprocConfig.
        return !string.IsNullOrEmpty(config.RuleEngineScript) && config.ViprocConfig.Any(b => b != 0);

    }

    /// <summary>
    /// Returns the end time of the last sequence of the camera's VCD metadata stream within the
    /// span. A missing stream (empty Guid) or an empty sequence list throws MissingDataException,
    /// which SearchAsync reports as missing data for that camera.
    /// </summary>
    private async Task<DateTime> GetEndOfTrackWithinSpanAsync(Camera camera, DateTime startTimeUtc, DateTime endTimeUtc, CancellationToken cancellationToken)
    {
        Guid streamGuid = m_archiveCommunicator.GetIxdalinVcdMetaDataStreamFor(camera.Id);
        if (streamGuid == Guid.Empty)
        {
            throw new MissingDataException(camera, $"Ixdalin VCD Stream could not be found for camera GUID: {camera.Id}");
        }

        IEnumerable<PlaybackSequence> camSequences = await m_archiveCommunicator.QuerySequencesAsync(camera.Id, streamGuid, startTimeUtc, endTimeUtc, cancellationToken);

        if (!camSequences.Any())
        {
            throw new MissingDataException(camera, $"Ixdalin VCD Recording could not be found for camera GUID in the given time: {camera.Id}");
        }

        // last place is the track that ends at its end last
        return camSequences.Last().EndTimeUtc;
    }
}
