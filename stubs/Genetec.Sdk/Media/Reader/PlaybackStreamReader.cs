// Stand-in of the host SDK (Genetec.Sdk): reads the recorded frames of one stream of one camera from the host's
// archive (the "recordings" of the data file), in time order.
using Genetec.Sdk.Media.Video;

namespace Genetec.Sdk.Media.Reader;

public sealed class PlaybackStreamReader : IDisposable
{
    private readonly Engine engine;
    private readonly Guid cameraGuid;
    private readonly Guid streamGuid;
    private IReadOnlyList<ArchiveFrame>? frames;
    private int position;
    private bool disposed;

    private PlaybackStreamReader(Engine engine, Guid cameraGuid, Guid streamGuid)
    {
        this.engine = engine;
        this.cameraGuid = cameraGuid;
        this.streamGuid = streamGuid;
    }

    public static PlaybackStreamReader CreateReader(IEngine engine, Guid cameraGuid, Guid streamGuid) =>
        new(Engine.From(engine), cameraGuid, streamGuid);

    /// <summary>
    /// Opens the stream at the start of its recording. Throws InvalidOperationException when the host has no such
    /// camera or the camera no such stream; a stream without recording opens and reads nothing.
    /// </summary>
    public Task ConnectAsync(CancellationToken cancellationToken)
    {
        cancellationToken.ThrowIfCancellationRequested();
        ObjectDisposedException.ThrowIf(this.disposed, this);
        this.frames = this.engine.System.GetFrames(this.cameraGuid, this.streamGuid)
            ?? throw new InvalidOperationException($"The host has no stream {this.streamGuid} of camera {this.cameraGuid}");
        this.position = 0;
        return Task.CompletedTask;
    }

    /// <summary>Moves to the first frame at or after <paramref name="time"/>.</summary>
    public Task SeekAsync(DateTime time, CancellationToken cancellationToken)
    {
        cancellationToken.ThrowIfCancellationRequested();
        var frames = this.ConnectedFrames();
        var utc = ArchiveData.ToUtc(time);
        int index = 0;
        while (index < frames.Count && frames[index].Time < utc)
        {
            index++;
        }

        this.position = index;
        return Task.CompletedTask;
    }

    /// <summary>
    /// The next frame. Throws EndReachedException after the last frame, and ConnectionLostException when the host has
    /// shut down.
    /// </summary>
    public Task<PlaybackFrame?> ReadAsync(CancellationToken cancellationToken)
    {
        cancellationToken.ThrowIfCancellationRequested();
        var frames = this.ConnectedFrames();
        if (this.engine.System.IsDisposed)
        {
            throw new ConnectionLostException("The host has shut down");
        }

        if (this.position >= frames.Count)
        {
            throw new EndReachedException($"End of the recording of stream {this.streamGuid} of camera {this.cameraGuid}");
        }

        var frame = frames[this.position++];
        return Task.FromResult<PlaybackFrame?>(new PlaybackFrame(frame.Time, frame.Data.ToArray(), frame.Encoding));
    }

    public void Dispose()
    {
        this.disposed = true;
        this.frames = null;
    }

    private IReadOnlyList<ArchiveFrame> ConnectedFrames()
    {
        ObjectDisposedException.ThrowIf(this.disposed, this);
        return this.frames ?? throw new InvalidOperationException("The reader is not connected");
    }
}

/// <summary>One recorded frame as the reader returns it; the buffer is the reader's copy.</summary>
public sealed class PlaybackFrame : IDisposable
{
    internal PlaybackFrame(DateTime frameTime, byte[] data, EncodingType format)
    {
        this.FrameTime = frameTime;
        this.Data = new ArraySegment<byte>(data);
        this.Format = format;
    }

    /// <summary>The time of the frame, UTC.</summary>
    public DateTime FrameTime { get; }

    public ArraySegment<byte> Data { get; private set; }

    public EncodingType Format { get; }

    /// <summary>Lets go of the buffer; Data is empty afterwards.</summary>
    public void Dispose() => this.Data = ArraySegment<byte>.Empty;
}

/// <summary>Thrown by ReadAsync after the last frame of the recording.</summary>
public sealed class EndReachedException(string message) : Exception(message);

/// <summary>Thrown by ReadAsync when the connection to the host is gone.</summary>
public sealed class ConnectionLostException(string message) : Exception(message);
