/*
 * Plays archived video for the selected event through a MediaPlayer obtained from the external
 * user control service. A new selection arrives as a messenger message and is converted on the
 * dispatcher. The generated change handler then stops playback and starts it again over a loop
 * window that is padded by LoopOffsetSeconds on each side. Player state events and rendered-frame
 * events are passed on as property change notifications, so bound views refresh the state flags,
 * times and progress values. Progress values are seconds counted from the loop start, and the
 * setter and seek commands map them back to absolute times.
 */
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using CommunityToolkit.Mvvm.Messaging;
using Microsoft.Extensions.Logging;
using Microsoft.Extensions.Options;
using Ixdalin.Dralevo.ForensicSearch.Common.Extensions;
using Ixdalin.Dralevo.ForensicSearch.Common.Messages;
using Ixdalin.Dralevo.ForensicSearch.Common.Services;
using Ixdalin.Dralevo.ForensicSearch.Common.Wrapper;
using System;
using System.Diagnostics.CodeAnalysis;

namespace Ixdalin.Dralevo.ForensicSearch.Common.ViewModels;

public partial class MediaPlayerViewModel : ObservableRecipient, IMediaPlayerViewModel, IRecipient<SelectedEventChangedMessage>
{
    private readonly ICameraService cameraService;
    private readonly IDialogService dialogService;
    private readonly IDispatcherService dispatcherService;
    private readonly IExternalUserControlService externalUserControlService;
    private readonly ILogger<ThumbnailViewModel> thumbnailLogger;

    [ObservableProperty]
    private MediaPlayer mediaPlayer;
    [ObservableProperty]
    private IvaEventViewModel selectedEvent; 
    [ObservableProperty]
    private bool isFullScreen;

    /// <summary>
    /// Rounded up to whole seconds, and 0 with no selection: an event from 10:00:00 to 10:00:12.3
    /// gives 12.3 s, which becomes 13.
    /// </summary>
    public double EventDurationSeconds
    {
        get
        {
            if (SelectedEvent == null)
                return 0.0;
            return Math.Ceiling((SelectedEvent.EndTime - SelectedEvent.StartTime).TotalSeconds);
        }
    }

    public double LoopOffsetSeconds { get; } = TimeSpan.FromSeconds(5).TotalSeconds;

    public MediaPlayerViewModel(IOptions<AppSettings> options,
        IMessenger messenger,
        ICameraService cameraService, 
        IDialogService dialogService, 
        IDispatcherService dispatcherService, 
        IExternalUserControlService externalUserControlService,
        ILogger<ThumbnailViewModel> thumbnailLogger)
        : base(messenger)
    {
        this.thumbnailLogger = thumbnailLogger;
        this.cameraService = cameraService;
        this.dialogService = dialogService;
        this.dispatcherService = dispatcherService;
        this.externalUserControlService = externalUserControlService;
        // Throws ArgumentNullException when options itself is null.
        FeatureManagement = options?.Value.FeatureManagement ?? throw new ArgumentNullException(nameof(options));

        MediaPlayer = this.externalUserControlService.GetMediaPlayer();
        // Any state change can affect every state-derived property, so all of them are raised
        // again, including the times that become null when the player stops.
        MediaPlayer.PlayerStateChanged += (sender, args) =>
        {
            OnPropertyChanged(nameof(IsPlaying));
            OnPropertyChanged(nameof(IsPaused));
            OnPropertyChanged(nameof(IsStopped));
            OnPropertyChanged(nameof(IsBusy));
            OnPropertyChanged(nameof(HasError));
            OnPropertyChanged(nameof(Error));
            OnPropertyChanged(nameof(PlayerCurrentTime));
            OnPropertyChanged(nameof(PlayerStartTime));
            OnPropertyChanged(nameof(PlayerEndTime));
        };

        // Each new frame moves only the progress position and the current time, so only those two
        // are raised.
        MediaPlayer.FrameRendered += (sender, args) =>
        {
            OnPropertyChanged(nameof(VideoProgressBarPosition));
            OnPropertyChanged(nameof(PlayerCurrentTime));
        };

        // Registration comes last, so a received selection can never reach a MediaPlayer that has
        // not yet been hooked up.
        messenger.Register(this);
    }

    public FeatureManagement FeatureManagement { get; }

    public bool IsPlaying => MediaPlayer?.State == MediaPlayer.PlayerState.Playing;
    public bool IsPaused => MediaPlayer?.State == MediaPlayer.PlayerState.Paused;
    public bool IsBusy => MediaPlayer?.State == MediaPlayer.PlayerState.Busy;
    /// <summary>
    /// Error counts as stopped here. Play still starts a new stream only from the exact Stopped
    /// state, so in Error it does nothing.
    /// </summary>
    public bool IsStopped => MediaPlayer?.State is MediaPlayer.PlayerState.Stopped or MediaPlayer.PlayerState.Error;
    public bool HasError => MediaPlayer?.State == MediaPlayer.PlayerState.Error;
    public string? Error => MediaPlayer?.GetError();
    /// <summary>
    /// The span of the loop range in seconds. A 12 s event with 5 s offsets gives 22.
    /// </summary>
    public double VideoProgressBarLength
    {
        get
        {
            MediaPlayer.GetLoopRange(out DateTime? start, out DateTime? end);
            if (start == null || end == null)
            {
                return 0.0;
            }

            TimeSpan? t = end - start;
            return t.Value.TotalSeconds;
        }
    }

    /// <summary>
    /// Seconds from the loop start to the last rendered frame. The setter reverses this: with a
    /// loop start of 09:59:55, a value of 7 seeks to 10:00:02.
    /// </summary>
    public double VideoProgressBarPosition
    {
        get
        {
            if (MediaPlayer == null)
            {
                return 0.0;
            }

            MediaPlayer.GetLoopRange(out DateTime? start, out DateTime? end);
            var last = MediaPlayer.LastRenderedFrameTime;
            if (start == null || end == null || last == null)
            {
                return 0.0;
            }
            TimeSpan? t = last - start;
            return t.Value.TotalSeconds;
        }
        set
        {
            if (MediaPlayer == null)
            {
                return;
            }

            MediaPlayer.GetLoopRange(out DateTime? start, out DateTime? end);
            if (start == null)
            {
                return;
            }

            MediaPlayer.Seek(start.Value + TimeSpan.FromSeconds(value));
        }
    } 
    
    /// <summary>
    /// Null while stopped or in error, so time displays blank out instead of showing a stale frame
    /// time.
    /// </summary>
    public DateTime? PlayerCurrentTime => IsStopped ? null : MediaPlayer?.LastRenderedFrameTime;
    public DateTime? PlayerStartTime
    {
        get
        {
            MediaPlayer.GetLoopRange(out DateTime? start, out DateTime? end);
            return IsStopped ? null : start;
        }
    }
    public DateTime? PlayerEndTime
    {
        get
        {
            MediaPlayer.GetLoopRange(out DateTime? start, out DateTime? end);
            return IsStopped ? null : end;
        }
    }

    /// <summary>
    /// The conversion runs through the dispatcher at Background priority. A null payload sets
    /// SelectedEvent to null, and the change handler ignores that, so current playback keeps
    /// running.
    /// </summary>
    public void Receive(SelectedEventChangedMessage message)
    {
        dispatcherService.Invoke(new Action(() => {
            SelectedEvent = message.Value?.ToViewModel(cameraService, thumbnailLogger);
        }), 
            System.Windows.Threading.DispatcherPriority.Background);
    }

    /// <summary>
    /// From Stopped, this opens the camera archive 5 s before the event and loops from event start
    /// minus 5 s to event end plus 5 s. From Paused, it first rewinds if the current frame is at or
    /// past the loop end, then resumes. Other states are ignored.
    /// </summary>
    [RelayCommand]
    void Play()
    {
        if (SelectedEvent == null) {
            return;
        }

        if (MediaPlayer?.State == MediaPlayer.PlayerState.Stopped) {
            TimeSpan loopOffset = TimeSpan.FromSeconds(LoopOffsetSeconds);
            MediaPlayer.PlayArchive(SelectedEvent.Camera.Id, seekTime: SelectedEvent.StartTime - loopOffset);
            MediaPlayer.SetLoopRange(startTime: SelectedEvent.StartTime - loopOffset, endTime: SelectedEvent.EndTime + loopOffset);
            OnPlaySequenceChanged();

        } else if (MediaPlayer?.State == MediaPlayer.PlayerState.Paused) {

            if (PlayerCurrentTime >= this.PlayerEndTime) {
                SeekToStart();
            }

            MediaPlayer.ResumePlaying();
        }
    }

    [RelayCommand]
    void Pause()
    {
        MediaPlayer?.Pause();
    }

    [RelayCommand]
    void Stop()
    {
        MediaPlayer?.StopPlaying();
    }

    [SuppressMessage("Usage", "MVVMTK0034:Direct field reference to [ObservableProperty] backing field", Justification = "<Pending>")]
    partial void OnSelectedEventChanged(IvaEventViewModel? value)
    {
        if (value == null) {
            return;
        }

        OnPropertyChanged(nameof(EventDurationSeconds));
        Stop();
        Play();
    }

    /// <summary>
    /// Seeks and new streams change the loop range and position without a frame or state event
    /// being guaranteed, so the bound range values are raised here.
    /// </summary>
    void OnPlaySequenceChanged()
    {
        OnPropertyChanged(nameof(VideoProgressBarLength));
        OnPropertyChanged(nameof(VideoProgressBarPosition));
        OnPropertyChanged(nameof(PlayerStartTime));
        OnPropertyChanged(nameof(PlayerEndTime));
    }

    [RelayCommand]
    void SeekRelative(int seconds)
    {
        var lastRenderedFrameTime = MediaPlayer?.LastRenderedFrameTime;
        if (lastRenderedFrameTime is null)
            return;

        MediaPlayer?.Seek(lastRenderedFrameTime.Value + TimeSpan.FromSeconds(seconds));
        OnPlaySequenceChanged();
    }

    [RelayCommand]
    void SeekToStart()
    {
        if (PlayerStartTime == null && SelectedEvent == null)
            return;
        MediaPlayer?.Seek(PlayerStartTime ?? SelectedEvent.StartTime);
        OnPlaySequenceChanged();
    }
    
    [RelayCommand]
    void SeekToEnd()
    {
        if (PlayerEndTime == null && SelectedEvent == null)
            return;
        MediaPlayer?.Seek(PlayerEndTime ?? SelectedEvent.EndTime);
        OnPlaySequenceChanged();
    }

    [RelayCommand]
    void SwitchToFullScreen()
    {
        IsFullScreen = true;
        dialogService.ShowMediaPlayerFullScreenWindow(this);
        var player = MediaPlayer;
        MediaPlayer = null;
        MediaPlayer = player;
        IsFullScreen = false;
    }

    [RelayCommand]
    void SwitchToNormalScreen()
    {
        Messenger.Send<CloseMediaPlayerFullScreenWindowMessage>(new CloseMediaPlayerFullScreenWindowMessage());
    }
}
