using System.Globalization;
using System.Windows.Controls;
using Genetec.Sdk;
using Genetec.Sdk.Media;
using Ixdalin.Dralevo.ForensicSearch.Common.Wrapper;

namespace Ixdalin.Dralevo.ForensicSearch.Client;

/// <summary>
/// The media player control over the host's player. The stand-in host's player (ArchivePlayer) has no video, so the
/// control shows, in place of a picture, the state and the time of the last recorded frame it has reached.
/// </summary>
public sealed class HostMediaPlayer : MediaPlayer
{
    private readonly ArchivePlayer player;
    private readonly TextBlock text = new() { HorizontalAlignment = System.Windows.HorizontalAlignment.Center, VerticalAlignment = System.Windows.VerticalAlignment.Center };

    public HostMediaPlayer(IEngine engine)
    {
        this.player = new ArchivePlayer(engine);
        this.Content = this.text;
        // The host's player reports on its own thread; the control and its listeners live on the UI thread.
        this.player.StateChanged += (_, _) => this.Dispatcher.BeginInvoke(() =>
        {
            this.Show();
            this.PlayerStateChanged?.Invoke(this, new StateChangedEventArgs(this.State));
        });
        this.player.FrameRendered += (_, time) => this.Dispatcher.BeginInvoke(() =>
        {
            this.Show();
            this.FrameRendered?.Invoke(this, new FrameRenderedEventArgs(time));
        });
    }

    public override event EventHandler<StateChangedEventArgs>? PlayerStateChanged;

    public override event EventHandler<FrameRenderedEventArgs>? FrameRendered;

    public override DateTime? LastRenderedFrameTime => this.player.LastRenderedFrameTime;

    /// <summary>The host's player's state, read at once: a Stop is seen by the next call, before its event is raised.</summary>
    public override PlayerState State
    {
        get => this.player.State switch
        {
            Genetec.Sdk.Media.PlayerState.Playing => PlayerState.Playing,
            Genetec.Sdk.Media.PlayerState.Paused => PlayerState.Paused,
            Genetec.Sdk.Media.PlayerState.Error => PlayerState.Error,
            _ => PlayerState.Stopped,
        };
        protected set => throw new NotSupportedException("The state is the host's player's");
    }

    public override void PlayArchive(Guid cameraGuid, DateTime seekTime) => this.player.PlayArchive(cameraGuid, seekTime);

    public override void PlayLive(Guid cameraGuid) => this.player.PlayLive(cameraGuid);

    public override void SetLoopRange(DateTime startTime, DateTime endTime) => this.player.SetLoop(startTime, endTime);

    public override void GetLoopRange(out DateTime? startTime, out DateTime? endTime) =>
        (startTime, endTime) = (this.player.LoopStart, this.player.LoopEnd);

    public override void StopPlaying() => this.player.Stop();

    public override void Pause() => this.player.Pause();

    public override void ResumePlaying() => this.player.Resume();

    public override void Seek(DateTime seekStartTime) => this.player.Seek(seekStartTime);

    public override string GetError() => this.player.ErrorText;

    private void Show() =>
        this.text.Text = $"{this.State} {this.player.LastRenderedFrameTime?.ToLocalTime().ToString(CultureInfo.CurrentCulture)} {this.player.ErrorText}";
}
