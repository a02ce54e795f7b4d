/*
 * Runs in a loop, about once a minute, and replays archived metadata for a time window that moves
 * forward each pass. Each pass reads the role's JSON configuration through the engine and goes
 * through the cameras selected for storage in turn. For each camera that has a VCD metadata
 * stream, it reads the frames from the window start up to, but not including, the window end, and
 * passes each one to the metadata handler. After every pass the next window starts where this one
 * ended, even if the pass failed or stopped early, so a failed window is never read again.
 */
using System;
using System.Diagnostics;
using System.Linq;
using System.Text.Json;
using System.Threading;
using System.Threading.Tasks;

using Ixdalin.Dralevo.ForensicSearch.Common.Models;
using Ixdalin.Dralevo.ForensicSearch.GenetecPlugin.Common.Extensions;
using Ixdalin.Dralevo.ForensicSearch.GenetecPlugin.Server.Models;
using Ixdalin.Dralevo.ForensicSearch.Infrastructure.Metadata.Services;

using Genetec.Sdk;
using Genetec.Sdk.Media.Reader;
using Genetec.Sdk.Media.Video;

using Microsoft.Extensions.Hosting;
using Microsoft.Extensions.Logging;

using Camera = Ixdalin.Dralevo.ForensicSearch.Common.Models.Camera;

namespace Ixdalin.Dralevo.ForensicSearch.GenetecPlugin.Server.Services;

/// <summary>
/// Background service for parsing metadata
/// </summary>
internal sealed class MetadataParserBackgroundService : BackgroundService
{
    private static readonly TimeSpan ConnectTimeout = TimeSpan.FromSeconds(1);
    private static readonly TimeSpan Interval = TimeSpan.FromMinutes(1);
    private readonly ILogger<MetadataParserBackgroundService> _logger;
    private readonly RoleInstanceData _instanceData;
    private readonly IEngine _engine;
    private readonly IMetadataHandler _metadataHandler;

    /// <summary>
    /// Constructor
    /// </summary>
    /// <param name="logger"></param>
    /// <param name="instanceData"></param>
    /// <param name="engine"></param>
    /// <param name="metadataHandler"></param>
    public MetadataParserBackgroundService(ILogger<MetadataParserBackgroundService> logger,
        RoleInstanceData instanceData,
        IEngine engine,
        IMetadataHandler metadataHandler)
    {
        _logger = logger;
        _instanceData = instanceData;
        _engine = engine;
        _metadataHandler = metadataHandler;
    }

    /// <inheritdoc />
    protected override async Task ExecuteAsync(CancellationToken stoppingToken)
    {
        // The start is set one Interval in the past, so the first pass runs at once and covers the
        // minute before startup. Here elapsed equals Interval, so there is no delay.
        var startTimeUtc = DateTimeOffset.UtcNow.Subtract(Interval);
        while (!stoppingToken.IsCancellationRequested)
        {
            var endTimeUtc = DateTimeOffset.UtcNow;
            try
            {
                // If less than one Interval has passed since the window start, the loop waits out
                // the rest and takes the end time again. For example, with a start of 12:00:00 and
                // a check at 12:00:40, it waits 20 s and ends the window at about 12:01:00. This
                // keeps each window at least one Interval long.
                var elapsed = endTimeUtc - startTimeUtc;
                if (elapsed < Interval)
                {
                    await Task.Delay(Interval - elapsed, stoppingToken).ConfigureAwait(false);
                    endTimeUtc = DateTimeOffset.UtcNow;
                }

                _logger?.LogInformation("Parsing from {Start} to {End}", startTimeUtc, endTimeUtc);

                var role = _engine.GetEntity<Genetec.Sdk.Entities.Role>(_instanceData.RoleGuid);
                if (role is null)
                {
                    // The role is looked up on every pass, so changes to its configuration take
                    // effect on the next window. The exception is caught below, and the window is
                    // skipped.
                    throw new InvalidOperationException("Role is missing");
                }

                // A JSON null gives a null result and throws. Malformed JSON makes JsonSerializer
                // throw. In both cases the error is logged and the window is dropped.
                var config = JsonSerializer.Deserialize<PluginConfig>(role.SpecificConfiguration)
                         ?? throw new InvalidOperationException("Configuration is missing");
                if (config.CamerasToStore == null || config.CamerasToStore.Count == 0)
                {
                    _logger?.LogDebug("No cameras to store selected");
                    // Because of the finally block, continue still moves the window forward. Time
                    // that passes while no cameras are selected is never read later.
                    continue;
                }

                var stopwatch = Stopwatch.StartNew();
                foreach (var camera in config.CamerasToStore)
                {
                    var cameraEntity = _engine.GetEntityOrNull<Genetec.Sdk.Entities.Camera>(camera.Id);
                    if (cameraEntity == null)
                    {
                        _logger?.LogWarning("Could not retrieve camera {Id}", camera.Id);
                        continue;
                    }

                    if (cameraEntity.MetadataStreams is null || cameraEntity.MetadataStreams.Count == 0)
                    {
                        _logger?.LogWarning("Camera {Name} {Guid} has no metadata streams", cameraEntity.Name, cameraEntity.Guid);
                        continue;
                    }

                    // Only the first stream whose media type matches the VCD type is read. Other
                    // metadata streams on the camera are ignored.
                    var vcdMetadataStream = cameraEntity.MetadataStreams.Where(m => m.MediaType == MetadataType.Vcd.Value)
                        .FirstOrDefault();
                    if (vcdMetadataStream is null)
                    {
                        _logger?.LogWarning("Camera {Name} {Guid} has no VCD stream", cameraEntity.Name, cameraEntity.Guid);
                        continue;
                    }

                    // Cameras are processed one after another over the same window. An exception
                    // that ParseMetadataAsync does not catch ends the whole pass, and the cameras
                    // after it get no data for this window.
                    await ParseMetadataAsync(startTimeUtc.UtcDateTime,
                            endTimeUtc.UtcDateTime,
                            camera,
                            vcdMetadataStream.StreamId,
                            stoppingToken)
                        .ConfigureAwait(false);
                }
                stopwatch.Stop();
                _logger?.LogInformation("Processed all cameras in {ElapsedMilliseconds} ms", stopwatch.ElapsedMilliseconds);

                startTimeUtc = endTimeUtc;
            }
            catch (OperationCanceledException)
            {
                // A cancelled token ends the delay or a read. Once the finally block runs, the
                // loop condition sees the cancellation and the service stops.
                _logger?.LogDebug("Operation cancelled");
            }
            catch (Exception e)
            {
                _logger?.LogError(e, "Unexpected exception thrown");
            }
            finally
            {
                // This runs on success, on continue and on failure, so the window always moves
                // forward.
                startTimeUtc = endTimeUtc;
            }
        }
    }

    /// <summary>
    /// Parses metadata
    /// </summary>
    /// <param name="startTimeUtc"></param>
    /// <param name="endTimeUtc"></param>
    /// <param name="camera"></param>
    /// <param name="metadataStreamId"></param>
    /// <param name="cancellationToken"></param>
    private async Task ParseMetadataAsync(DateTime startTimeUtc,
        DateTime endTimeUtc,
        Camera camera,
        Guid metadataStreamId,
        CancellationToken cancellationToken)
    {
        _logger.LogDebug("Processing camera {Name} {Guid}", camera.Name, camera.Id);
        // The reader plays back one metadata stream of the camera. It is disposed when the method
        // returns, on every path.
        using var streamReader = PlaybackStreamReader.CreateReader(_engine, camera.Id, metadataStreamId);
        // The linked source lets the connect attempt be cancelled on timeout without cancelling
        // the service token.
        using var connectTaskCancellationTokenSource = CancellationTokenSource.CreateLinkedTokenSource(cancellationToken);
        var connectTask = streamReader.ConnectAsync(connectTaskCancellationTokenSource.Token);
        // The connect attempt races a one-second delay. If the delay wins, the connect is
        // cancelled and the camera is skipped for this window. If the service token is cancelled,
        // the delay also finishes first, so the method returns.
        var delayTask = Task.Delay(ConnectTimeout, cancellationToken);
        var completingTask = await Task.WhenAny(connectTask, delayTask).ConfigureAwait(false);
        if (completingTask != connectTask)
        {
            _logger.LogWarning("Could not connect to {Name} {Guid}", camera.Name, camera.Id);
            connectTaskCancellationTokenSource.Cancel();

            return;
        }

        _logger.LogDebug("Seeking to {DateTime}", startTimeUtc);
        // The reader seeks to the window start, so the previous window's end becomes this window's
        // first frame time.
        await streamReader.SeekAsync(startTimeUtc, cancellationToken).ConfigureAwait(false);

        var isDataAvailable = true;
        while (isDataAvailable)
        {
            try
            {
                using var rawData = await streamReader.ReadAsync(cancellationToken).ConfigureAwait(false);
                if (rawData is null)
                {
                    isDataAvailable = false;
                    break;
                }

                // The end of the window is excluded. A frame stamped exactly at endTimeUtc is read
                // in the next window, which starts at that same time.
                if (rawData.FrameTime >= endTimeUtc)
                {
                    isDataAvailable = false;
                    break;
                }

                // The first frame that is not VCD stops reading this camera for the rest of the
                // window.
                if (rawData.Format != MimeTypes.ApplicationVcd)
                {
                    _logger.LogWarning("Format of the data is not {Type}", MimeTypes.ApplicationVcd);
                    break;
                }

                // Each frame's time and raw bytes go to the handler along with the configured
                // camera, not the engine's camera entity.
                _metadataHandler.ExtractAndStoreMetadata(camera, rawData.FrameTime, rawData.Data);
            }
            catch (EndReachedException)
            {
                _logger.LogDebug("Reached end of track");
                isDataAvailable = false;
            }
            catch (ConnectionLostException)
            {
                _logger.LogError("Lost connection to the Genetec archive while reading metadata");
                isDataAvailable = false;
            }
        }
    }
}
