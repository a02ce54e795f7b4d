/*
 * Shows the details of one selected event and drives an archive video player around it. A
 * selection message arrives in Receive and is converted on the dispatcher into a view model.
 * Setting SelectedEvent restarts playback with Stop and then Play, which opens the archive five
 * seconds before the event and loops until five seconds after it. The state and time properties
 * are read live from MediaPlayer, so the player's event handlers and OnPlaySequenceChanged only
 * raise change notifications. CreateBookmark stores the selected event and broadcasts the
 * resulting bookmark.
 */
using System;
using System.Windows.Threading;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using CommunityToolkit.Mvvm.Messaging;
using Microsoft.Extensions.Logging;
using Ixdalin.Dralevo.ForensicSearch.Common.Extensions;
using Ixdalin.Dralevo.ForensicSearch.Common.Messages;
using Ixdalin.Dralevo.ForensicSearch.Common.Models;
using Ixdalin.Dralevo.ForensicSearch.Common.Services;
using Ixdalin.Dralevo.ForensicSearch.Common.Wrapper;

namespace Ixdalin.Dralevo.ForensicSearch.Common.ViewModels
{
    public partial class DetailsViewModel : ObservableRecipient, IDetailsViewModel, IRecipient<SelectedEventChangedMessage>
    {
        private readonly ILogger<DetailsViewModel> m_logger;
        private readonly IBookmarkService m_bookmarkService;
        private readonly ICameraService m_cameraService;
        private readonly IDispatcherService m_dispatcherService;
        private readonly IExternalUserControlService m_externalUserControlService;

        /// <summary>
        /// Setting the generated property runs OnSelectedEventChanged and re-evaluates CanBookmark
        /// for CreateBookmarkCommand.
        /// </summary>
        [ObservableProperty]
        [NotifyCanExecuteChangedFor(nameof(CreateBookmarkCommand))]
        private IvaEventViewModel? m_selectedEvent = null;

        public DetailsViewModel(ILogger<DetailsViewModel> logger, IMessenger messenger, IBookmarkService bookmarkService, ICameraService cameraService, IDispatcherService dispatcherService, IExternalUserControlService externalUserControlService) 
            : base(messenger)
        {
            m_logger = logger;
            m_bookmarkService = bookmarkService;
            m_cameraService = cameraService;
            m_dispatcherService = dispatcherService;
            m_externalUserControlService = externalUserControlService;
            
            // No playback value is cached in this class; every property below queries this player
            // on each read, so these handlers only tell the view to re-read.
            MediaPlayer = m_externalUserControlService.GetMediaPlayer();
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
            // A new frame only moves the position and current time, so only those two are
            // re-notified.
            MediaPlayer.FrameRendered += (sender, args) =>
            {
                OnPropertyChanged(nameof(VideoProgressBarPosition));
                OnPropertyChanged(nameof(PlayerCurrentTime));
            };
        }

        public MediaPlayer MediaPlayer { get; private set; }

        public void Receive(SelectedEventChangedMessage message)
        {
            // Invoke runs the conversion and the property change on the dispatcher thread at
            // background priority. If Dispatcher is null, the message is dropped. A null message
            // value clears SelectedEvent.
            m_dispatcherService.Dispatcher?.Invoke(() =>
            {
                SelectedEvent = message.Value?.ToViewModel(m_cameraService);
            }, DispatcherPriority.Background);
        }

        partial void OnSelectedEventChanged(IvaEventViewModel? value)
        {
            // Clearing the selection leaves the player as it is.
            if (value is null)
            {
                return;
            }

            // Stop comes first so that Play finds the player Stopped and opens the new event.
            // Without it, a player that is already Playing would ignore Play and keep showing the
            // old event.
            Stop();
            Play();
        }

        [RelayCommand]
        private void Play()
        {
            // Only the Stopped and Paused states act below. In Playing, Busy or Error the call
            // does nothing, so an Error state is not restarted here even though IsStopped reports
            // it as stopped.
            if (SelectedEvent is null)
            {
                return;
            }
            
            // If we are stopped, set the play range and start playing.
            if (MediaPlayer.State == MediaPlayer.PlayerState.Stopped)
            {
                // Example: an event from 10:00:00 to 10:00:20 starts playing at 09:59:55 and loops
                // from 09:59:55 to 10:00:25, giving a 30 s progress bar.
                var safetyInterval = TimeSpan.FromSeconds(5);
                MediaPlayer.PlayArchive(SelectedEvent.Camera.Id, SelectedEvent.StartTime - safetyInterval);
                MediaPlayer.SetLoopRange(SelectedEvent.StartTime - safetyInterval, SelectedEvent.EndTime + safetyInterval);
                
                OnPlaySequenceChanged();
            }
            // If we are paused, resume playing. If the current frame is not in the play range, jump back first.
            else if (MediaPlayer.State == MediaPlayer.PlayerState.Paused)
            {
                // While paused, both times are normally set. If either is null the comparison is
                // false and playback resumes in place.
                if (PlayerCurrentTime >= PlayerEndTime)
                {
                    SeekToStart();
                }
                    
                MediaPlayer.ResumePlaying();
            }
        }

        [RelayCommand]
        private void Pause()
        {
            MediaPlayer.Pause();
        }

        [RelayCommand]
        private void Stop()
        {
            MediaPlayer.StopPlaying();
        }

        private void OnPlaySequenceChanged()
        {
            OnPropertyChanged(nameof(VideoProgressBarLength));
            OnPropertyChanged(nameof(VideoProgressBarPosition));
            OnPropertyChanged(nameof(PlayerStartTime));
            OnPropertyChanged(nameof(PlayerEndTime));
        }

        [RelayCommand]
        private void SeekRelative(int seconds)
        {
            // Null means no frame has rendered yet, so there is no position to offset from. The
            // result is not clamped to the loop range. For example, -5 from 10:00:03 seeks to
            // 09:59:58.
            if (MediaPlayer.LastRenderedFrameTime is null)
            {
                return;
            }

            MediaPlayer.Seek(MediaPlayer.LastRenderedFrameTime.Value + TimeSpan.FromSeconds(seconds));
            OnPlaySequenceChanged();
        }
        
        [RelayCommand]
        private void SeekToStart()
        {
            // PlayerStartTime is null while stopped, so it falls back to the raw event start,
            // which has no safety interval.
            var startTime = PlayerStartTime ?? SelectedEvent?.StartTime;
            if (startTime is null)
            {
                return;
            }

            MediaPlayer.Seek(startTime.Value);
            OnPlaySequenceChanged();
        }
        
        [RelayCommand]
        private void SeekToEnd()
        {
            // This falls back to the raw event end in the same way when the player is stopped.
            var endTime = PlayerEndTime ?? SelectedEvent?.EndTime;
            if (endTime is null)
            {
                return;
            }

            MediaPlayer.Seek(endTime.Value);
            OnPlaySequenceChanged();
        }

        public bool IsPlaying => MediaPlayer.State == MediaPlayer.PlayerState.Playing;

        public bool IsPaused => MediaPlayer.State == MediaPlayer.PlayerState.Paused;
        
        public bool IsBusy => MediaPlayer.State == MediaPlayer.PlayerState.Busy;

        /// <summary>
        /// Error counts as stopped, so the time properties also return null in the error state.
        /// </summary>
        public bool IsStopped => MediaPlayer.State == MediaPlayer.PlayerState.Stopped 
                                 || MediaPlayer.State == MediaPlayer.PlayerState.Error;
        
        public bool HasError => MediaPlayer.State == MediaPlayer.PlayerState.Error;
        
        public string? Error => MediaPlayer.GetError();

        public double VideoProgressBarLength
        {
            get
            {
                // The bar length is the loop range in seconds, or 0 when no range is set. For
                // example, 09:59:55 to 10:00:25 gives 30.
                MediaPlayer.GetLoopRange(out var startTime, out var endTime);

                if (startTime is null || endTime is null)
                {
                    return 0;
                }

                return (endTime - startTime)!.Value.TotalSeconds;
            }
        }

        public double VideoProgressBarPosition
        {
            get
            {
                MediaPlayer.GetLoopRange(out var startTime, out var endTime);
                var lastRenderedFrameTime = MediaPlayer.LastRenderedFrameTime;

                if (startTime is null || endTime is null || lastRenderedFrameTime is null)
                {
                    return 0;
                }

                // The position is measured from the loop start. A frame at 10:00:00 with the loop
                // starting at 09:59:55 gives 5.
                return (lastRenderedFrameTime - startTime)!.Value.TotalSeconds;
            }
            set
            {
                // The setter converts seconds back to absolute time, so 5 seeks to 10:00:00. It
                // raises no notification itself.
                MediaPlayer.GetLoopRange(out var startTime, out _);
                
                if (startTime is null)
                {
                    return;
                }

                MediaPlayer.Seek(startTime.Value + TimeSpan.FromSeconds(value));
            }
        }

        public DateTime? PlayerCurrentTime => IsStopped ? null : MediaPlayer.LastRenderedFrameTime;

        public DateTime? PlayerStartTime
        {
            get { MediaPlayer.GetLoopRange(out var startTime, out _); return IsStopped ? null : startTime; }
        } 
        
        public DateTime? PlayerEndTime
        {
            get { MediaPlayer.GetLoopRange(out _, out var endTime); return IsStopped ? null : endTime; }
        }

        public bool CanBookmark => SelectedEvent is not null;

        [RelayCommand(CanExecute = nameof(CanBookmark))]
        private void CreateBookmark()
        {
            // SelectedEvent is non-null when this runs through the command, because CanBookmark
            // gates it. The message passes the stored bookmark to other recipients.
            var bookmark = m_bookmarkService.AddBookmark(SelectedEvent!.ToModel());
            Messenger.Send(new NewBookmarkMessage(bookmark));
        }
    }
}
