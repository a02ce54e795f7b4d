// Stand-in of the forensic search server (FSS): one search. It plays the search's range of the recording URL
// (RtspReplay), reads each replayed VCD metadata frame (Ixdalin.Dralevo.ForensicSearch.Infrastructure VcdFrame) and answers from what it read:
// - Config search: the VCA configuration the frames carry (the last one in the range), as one ConfigResult with
//   the Viproc configuration bytes and the rule-engine script (Britetec.VidosLite VcaConfiguration);
// - IVA search: one IvaResult per object seen, from its first to its last frame, with its bounding box where it
//   was first seen; its rule is the first task (lowest id) of the request's rule-engine script, the task an
//   object in the field sets off; the stand-in does not run the script.
// Search.Status gives the position within the range after each frame.
using System.Collections.ObjectModel;
using Britetec.VidosLite;
using Ixdalin.Dralevo.ForensicSearch.Infrastructure.Metadata;
using Ixdalin.Dralevo.FssClient;
using Microsoft.Extensions.Logging;

namespace FssServer;

/// <summary>A search that ends with the given error code.</summary>
internal sealed class SearchException(SessionError code, string message) : Exception(message)
{
    public SessionError Code { get; } = code;
}

internal sealed class Search
{
    private readonly ulong transactionId;
    private readonly SearchCreateRequest request;
    private readonly Func<string, object, Task> notify;
    private readonly ILogger? logger;

    public Search(ulong transactionId, SearchCreateRequest request, Func<string, object, Task> notify, ILogger? logger)
    {
        this.transactionId = transactionId;
        this.request = request;
        this.notify = notify;
        this.logger = logger;
    }

    public async Task RunAsync(CancellationToken ct)
    {
        var start = ToUtc(this.request.StartTime);
        var end = ToUtc(this.request.EndTime);
        if (end <= start)
        {
            throw new SearchException(SessionError.InvalidTime, "The search ends before it starts");
        }

        uint ruleId = 0;
        if (this.request.SearchType == EnumSearchType.IVA)
        {
            var tasks = VcaScript.GetVCATaskMapping(this.request.RuleEngineScript?.V1 ?? string.Empty);
            if (tasks.Count == 0)
            {
                throw new SearchException(SessionError.InvalidSearchConfig, "The rule-engine script has no task");
            }

            ruleId = (uint)tasks.Keys.Min();
        }
        else if (this.request.SearchType != EnumSearchType.Config)
        {
            throw new SearchException(SessionError.InvalidSearchType, $"Unknown search type {this.request.SearchType}");
        }

        var objects = new Dictionary<uint, IvaResult>();
        (byte[] Bytes, DateTime First, DateTime Last)? configuration = null;
        var frames = 0;

        await using (var replay = await RtspReplay.PlayAsync(this.request.RecordingUrl, start, end, ct))
        {
            await foreach (var frame in replay.ReadFramesAsync(ct))
            {
                if (frame.Time > end)
                {
                    break;
                }

                if (frame.Time < start)
                {
                    continue;
                }

                frames++;
                var vcd = VcdFrame.Parse(frame.Data);
                if (vcd.Configuration is { Length: > 0 } bytes)
                {
                    configuration = configuration is { } c && c.Bytes.AsSpan().SequenceEqual(bytes)
                        ? c with { Last = frame.Time }
                        : (bytes, frame.Time, frame.Time);
                }

                if (this.request.SearchType == EnumSearchType.IVA)
                {
                    var seen = vcd.Objects.Select(o => o.Id).ToHashSet();
                    // An object that is no longer in the frame has left: its result is complete.
                    await this.SendResultsAsync(objects.Where(o => !seen.Contains(o.Key)).ToList(), objects);
                    foreach (var o in vcd.Objects)
                    {
                        var box = o.BoundingBox;
                        objects[o.Id] = objects.TryGetValue(o.Id, out var result)
                            ? result with { EndTime = frame.Time }
                            : new IvaResult(frame.Time, frame.Time, ruleId,
                                [new DetectionObject(o.Id, new BoundingBox(box.Left, box.Top, box.Width, box.Height), frame.Time)]);
                    }
                }

                await this.notify("Search.Status", new SearchStatusData(this.transactionId, (frame.Time - start) / (end - start), frame.Time));
            }
        }

        await this.SendResultsAsync(objects.ToList(), objects);
        if (this.request.SearchType == EnumSearchType.Config && configuration is { } found)
        {
            var vca = new VcaConfiguration(found.Bytes);
            var config = new ConfigResult(found.First, found.Last, vca.GetViproc()?.Buffer ?? [],
                new RuleEngineScriptObj(vca.GetScriptTag()?.Text ?? string.Empty), []);
            await this.notify("Search.Result", new SearchResultData(this.transactionId, [new Result(null!, config)]));
        }

        this.logger?.LogInformation("Search {TransactionId}: {Frames} frames read", this.transactionId, frames);
        await this.notify("Search.Status", new SearchStatusData(this.transactionId, 1, end));
    }

    private async Task SendResultsAsync(List<KeyValuePair<uint, IvaResult>> done, Dictionary<uint, IvaResult> objects)
    {
        if (done.Count == 0)
        {
            return;
        }

        foreach (var o in done)
        {
            objects.Remove(o.Key);
        }

        await this.notify("Search.Result", new SearchResultData(this.transactionId,
            new Collection<Result>(done.Select(o => new Result(o.Value, null!)).ToList())));
    }

    private static DateTime ToUtc(DateTime time) =>
        time.Kind == DateTimeKind.Unspecified ? DateTime.SpecifyKind(time, DateTimeKind.Utc) : time.ToUniversalTime();
}
