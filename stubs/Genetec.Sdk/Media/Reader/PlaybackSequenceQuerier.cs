// Stand-in of the host SDK (Genetec.Sdk): lists the recorded sequences of one stream of one camera. Each recording
// of the data file is one sequence, from its first to its last frame.
namespace Genetec.Sdk.Media.Reader;

public sealed class PlaybackSequenceQuerier : IDisposable
{
    private readonly Engine engine;
    private readonly Guid cameraGuid;
    private readonly Guid streamGuid;
    private bool disposed;

    private PlaybackSequenceQuerier(Engine engine, Guid cameraGuid, Guid streamGuid)
    {
        this.engine = engine;
        this.cameraGuid = cameraGuid;
        this.streamGuid = streamGuid;
    }

    public static PlaybackSequenceQuerier CreateQuerier(IEngine engine, Guid cameraGuid, Guid streamGuid) =>
        new(Engine.From(engine), cameraGuid, streamGuid);

    /// <summary>
    /// The sequences that overlap <paramref name="range"/>, whole (not cut to the range), in the order of the data
    /// file; none for an unknown camera or stream.
    /// </summary>
    public Task<List<PlaybackSequence>> QuerySequencesAsync(DateTimeRange range, CancellationToken cancellationToken)
    {
        ArgumentNullException.ThrowIfNull(range);
        ObjectDisposedException.ThrowIf(this.disposed, this);
        cancellationToken.ThrowIfCancellationRequested();
        var start = ArchiveData.ToUtc(range.StartTime);
        var end = ArchiveData.ToUtc(range.EndTime);
        var sequences = this.engine.System.GetSequences(this.cameraGuid, this.streamGuid)
            .Where(s => s.Start <= end && s.End >= start)
            .Select(s => new PlaybackSequence(new DateTimeRange { StartTime = s.Start, EndTime = s.End }))
            .ToList();
        return Task.FromResult(sequences);
    }

    public void Dispose() => this.disposed = true;
}

/// <summary>One recorded sequence.</summary>
public sealed class PlaybackSequence
{
    internal PlaybackSequence(DateTimeRange range)
    {
        this.Range = range;
    }

    public DateTimeRange Range { get; }
}
