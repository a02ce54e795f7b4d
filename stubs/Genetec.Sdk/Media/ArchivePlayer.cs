// Stand-in of the host SDK (Genetec.Sdk): the host's player that a client shows recorded video in. The stand-in's
// archive holds metadata only, no video, so this player draws nothing: it runs a play clock (real time, on a timer)
// over the camera's recording and reports each recorded frame the clock passes as rendered. Live video does not exist
// here, so PlayLive ends in the Error state.
namespace Genetec.Sdk.Media;

public enum PlayerState
{
    Stopped,
    Playing,
    Paused,
    Error,
}

public sealed class ArchivePlayer : IDisposable
{
    private static readonly TimeSpan Tick = TimeSpan.FromMilliseconds(100);

    private readonly Engine engine;
    private readonly object gate = new();
    private readonly Timer timer;
    private IReadOnlyList<ArchiveFrame> frames = [];
    private int next;
    private DateTime clock;

    public ArchivePlayer(IEngine engine)
    {
        this.engine = Engine.From(engine);
        this.timer = new Timer(_ => this.OnTick());
    }

    /// <summary>Raised on the timer's thread when State changes.</summary>
    public event EventHandler? StateChanged;

    /// <summary>Raised on the timer's thread with the time of each recorded frame the play clock passes.</summary>
    public event EventHandler<DateTime>? FrameRendered;

    public PlayerState State { get; private set; }

    /// <summary>Why the player is in the Error state; empty otherwise.</summary>
    public string ErrorText { get; private set; } = string.Empty;

    public DateTime? LastRenderedFrameTime { get; private set; }

    /// <summary>The range played over and over; null when none is set.</summary>
    public DateTime? LoopStart { get; private set; }

    public DateTime? LoopEnd { get; private set; }

    /// <summary>Plays the recording of the camera from <paramref name="seekTime"/> (UTC).</summary>
    public void PlayArchive(Guid cameraGuid, DateTime seekTime)
    {
        lock (this.gate)
        {
            if (this.engine.GetEntity(cameraGuid) is not Entities.Camera)
            {
                this.SetState(PlayerState.Error, $"The host has no camera {cameraGuid}");
                return;
            }

            this.frames = this.engine.System.GetCameraFrames(cameraGuid);
            this.LoopStart = this.LoopEnd = null;
            this.MoveTo(seekTime);
            this.SetState(PlayerState.Playing, string.Empty);
        }
    }

    public void PlayLive(Guid cameraGuid)
    {
        lock (this.gate)
        {
            this.SetState(PlayerState.Error, $"This host records no live video of camera {cameraGuid}");
        }
    }

    /// <summary>Plays the range over and over from now on.</summary>
    public void SetLoop(DateTime startTime, DateTime endTime)
    {
        lock (this.gate)
        {
            this.LoopStart = ArchiveData.ToUtc(startTime);
            this.LoopEnd = ArchiveData.ToUtc(endTime);
        }
    }

    public void Pause() => this.Change(PlayerState.Playing, PlayerState.Paused);

    public void Resume() => this.Change(PlayerState.Paused, PlayerState.Playing);

    public void Stop()
    {
        lock (this.gate)
        {
            this.LastRenderedFrameTime = null;
            this.SetState(PlayerState.Stopped, string.Empty);
        }
    }

    public void Seek(DateTime time)
    {
        lock (this.gate)
        {
            this.MoveTo(time);
        }
    }

    public void Dispose() => this.timer.Dispose();

    private void Change(PlayerState from, PlayerState to)
    {
        lock (this.gate)
        {
            if (this.State == from)
            {
                this.SetState(to, string.Empty);
            }
        }
    }

    private void MoveTo(DateTime time)
    {
        this.clock = ArchiveData.ToUtc(time);
        this.next = 0;
        while (this.next < this.frames.Count && this.frames[this.next].Time < this.clock)
        {
            this.next++;
        }
    }

    /// <summary>Called under the lock; the timer runs only while playing.</summary>
    private void SetState(PlayerState state, string errorText)
    {
        this.ErrorText = errorText;
        this.timer.Change(state == PlayerState.Playing ? Tick : Timeout.InfiniteTimeSpan, Tick);
        if (this.State != state)
        {
            this.State = state;
            ThreadPool.QueueUserWorkItem(_ => this.StateChanged?.Invoke(this, EventArgs.Empty));
        }
    }

    private void OnTick()
    {
        var rendered = new List<DateTime>();
        lock (this.gate)
        {
            if (this.State != PlayerState.Playing)
            {
                return;
            }

            this.clock += Tick;
            while (this.next < this.frames.Count && this.frames[this.next].Time <= this.clock)
            {
                rendered.Add(this.frames[this.next++].Time);
            }

            if (rendered.Count > 0)
            {
                this.LastRenderedFrameTime = rendered[^1];
            }

            if (this.LoopStart is { } start && this.LoopEnd is { } end && this.clock >= end)
            {
                this.MoveTo(start);
            }
            else if (this.LoopEnd is null && this.next >= this.frames.Count)
            {
                this.SetState(PlayerState.Stopped, string.Empty);
            }
        }

        foreach (var time in rendered)
        {
            this.FrameRendered?.Invoke(this, time);
        }
    }
}
