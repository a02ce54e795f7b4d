using System;
using System.Windows.Controls;

namespace Ixdalin.Dralevo.ForensicSearch.Common.Wrapper
{
    /// <summary>
    /// Class holding event-args for player-state change events.
    /// </summary>
    public class StateChangedEventArgs : EventArgs
    {
        /// <summary>
        /// The state is captured once. Handlers see the state from when the event was raised, even
        /// if the player has changed since.
        /// </summary>
        public StateChangedEventArgs(MediaPlayer.PlayerState state)
        {
            State = state;
        }

        /// <summary>
        /// Player state
        /// </summary>
        public MediaPlayer.PlayerState State { get; private set; }
    }

    /// <summary>
    /// Class holding event-args for player frame-rendering events.
    /// </summary>
    public class FrameRenderedEventArgs : EventArgs
    {
        /// <summary>
        /// The frame time is fixed at construction, so a later frame cannot change the time a
        /// handler reads.
        /// </summary>
        public FrameRenderedEventArgs(DateTime frameTime)
        {
            FrameTime = frameTime;
        }

        /// <summary>
        /// Time of the rendered frame.
        /// </summary>
        public DateTime FrameTime { get; private set; }
    }

    /// <summary>
    /// Abstract base-class for MediaPlayers.
    /// </summary>
    public abstract class MediaPlayer : UserControl
    {
        /// <summary>
        /// Player state.
        /// </summary>
        public enum PlayerState
        {
            /// <summary>
            /// Callers may store or compare these members by their numeric value. New members
            /// belong at the end so existing values stay the same.
            /// </summary>
            Playing,
            Stopped,
            Paused,
            Error,
            Busy,
        }

        /// <summary>
        /// Plays Archive of selected camera.
        /// </summary>
        /// <param name="cameraGuid">Camera Id.</param>
        /// <param name="seekTime">Time to play</param>
        public abstract void PlayArchive(Guid cameraGuid, DateTime seekTime);

        /// <summary>
        /// Plays live-stream of selected camera.
        /// </summary>
        /// <param name="cameraGuid">Camera Id.</param>
        public abstract void PlayLive(Guid cameraGuid);

        /// <summary>
        /// Restricts temporal loop-range of player.
        /// </summary>
        /// <param name="startTime">Start-Time of loop.</param>
        /// <param name="endTime">End-Time of loop.</param>
        public abstract void SetLoopRange(DateTime startTime, DateTime endTime);

        /// <summary>
        /// Gets the restricted loop range.
        /// </summary>
        /// <param name="startTime">Start-time of loop.</param>
        /// <param name="endTime">End-Time of loop.</param>
        public abstract void GetLoopRange(out DateTime? startTime, out DateTime? endTime);

        /// <summary>
        /// Stops the player.
        /// </summary>
        public abstract void StopPlaying();

        /// <summary>
        /// Pauses the player.
        /// </summary>
        public abstract void Pause();

        /// <summary>
        /// Resumes the player.
        /// </summary>
        public abstract void ResumePlaying();

        /// <summary>
        /// Seeks (FastForward-like) to specific time.
        /// </summary>
        /// <param name="seekStartTime">Time to seek</param>
        public abstract void Seek(DateTime seekStartTime);

        /// <summary>
        /// Gets the reasons for error state of player.
        /// </summary>
        public abstract string GetError();

        /// <summary>
        /// Gets the frame-time of last rendered frame.
        /// </summary>
        public abstract DateTime? LastRenderedFrameTime { get; }

        /// <summary>
        /// Player state
        /// </summary>
        public abstract PlayerState State { get; protected set; }

        /// <summary>
        /// Event for player-state-changed event.
        /// </summary>
        public abstract event EventHandler<StateChangedEventArgs> PlayerStateChanged;

        /// <summary>
        /// Event for a new rendered frame.
        /// </summary>
        public abstract event EventHandler<FrameRenderedEventArgs> FrameRendered;
    }
}
