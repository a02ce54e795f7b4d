/*
 * Defines an abstract WPF user-control contract for playing video from a camera identified by a
 * Guid. Playback can be live or archived from a seek time, with loop ranges, pause, resume, seek
 * and error text. The two event-argument types carry the new player state and the time of each
 * rendered frame. This code holds no state itself; implementations raise PlayerStateChanged and
 * FrameRendered.
 */
namespace Ixdalin.Dralevo.ForensicSearch.Common.Wrapper {
    public class StateChangedEventArgs : System.EventArgs 
    {
        public StateChangedEventArgs(MediaPlayer.PlayerState state)
        {
            State = state;
        }
        public MediaPlayer.PlayerState State { get; private set; }
    }
    
    public class FrameRenderedEventArgs : System.EventArgs 
    {
        public FrameRenderedEventArgs(System.DateTime frameTime)
        {
            FrameTime = frameTime;
        }
        public System.DateTime FrameTime { get; private set; }
    }

    public abstract class MediaPlayer : System.Windows.Controls.UserControl 
    {
        public enum PlayerState
        {
            Playing,
            Stopped,
            Paused,
            Error,
            Busy
        }

        public abstract event System.EventHandler<StateChangedEventArgs> PlayerStateChanged;

        public abstract event System.EventHandler<FrameRenderedEventArgs> FrameRendered;

        public abstract System.Nullable<System.DateTime> LastRenderedFrameTime { get; }

        /// <summary>
        /// The protected setter means only derived players can change State.
        /// </summary>
        public abstract PlayerState State { get; protected set; }

        public abstract void PlayArchive(System.Guid cameraGuid, System.DateTime seekTime);

        public abstract void PlayLive(System.Guid cameraGuid);

        public abstract void SetLoopRange(System.DateTime startTime, System.DateTime endTime);

        public abstract void GetLoopRange(out System.Nullable<System.DateTime> startTime, out System.Nullable<System.DateTime> endTime);

        public abstract void StopPlaying();

        public abstract void Pause();

        public abstract void ResumePlaying();

        public abstract void Seek(System.DateTime seekStartTime);

        public abstract string GetError();
    }
}
