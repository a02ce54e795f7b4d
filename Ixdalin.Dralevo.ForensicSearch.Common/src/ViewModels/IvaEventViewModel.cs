using System;
using Microsoft.Extensions.Logging;
using Ixdalin.Dralevo.ForensicSearch.Common.Extensions;
using Ixdalin.Dralevo.ForensicSearch.Common.Services;
using Ixdalin.Dralevo.ForensicSearch.Common.Models;
using CommunityToolkit.Mvvm.ComponentModel;

namespace Ixdalin.Dralevo.ForensicSearch.Common.ViewModels
{
    /// <summary>
    /// One detected event for display. Its thumbnail is built once, in the constructor.
    /// </summary>
    public class IvaEventViewModel : ObservableObject
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="IvaEventViewModel"/> class.
        /// </summary>
        /// <param name="cameraService">Camera service.</param>
        /// <param name="camera">Camera.</param>
        /// <param name="startTime">The start time of the event.</param>
        /// <param name="endTime">The end time of the event.</param>
        /// <param name="rule">Triggered rule.</param>
        /// <param name="detectedObject">The detected object for the event.</param>
        /// <param name="snapshot">The snapshot.</param>
        /// <param name="logger">Thumbnail logger instance.</param>
        public IvaEventViewModel(ICameraService cameraService, CameraViewModel camera, DateTime startTime, DateTime endTime,
            RuleViewModel rule, DetectedObjectViewModel detectedObject, SnapShot snapshot, ILogger<ThumbnailViewModel> logger)
        {
            Camera = camera;
            StartTime = startTime;
            EndTime = endTime;
            Rule = rule;
            DetectedObject = detectedObject;

            // The thumbnail uses the constructor's detectedObject, so replacing DetectedObject
            // through its init accessor does not change the thumbnail.
            Thumbnail = new ThumbnailViewModel(cameraService, camera.ToModel(), startTime, false, detectedObject, snapshot, logger);
        }

        /// <summary>Gets the camera.</summary>
        /// <value>The camera.</value>
        public CameraViewModel Camera { get; }

        /// <summary>Gets the start time of the event.</summary>
        /// <value>The start time of the event.</value>
        public DateTime StartTime { get; }

        /// <summary>Gets the end time of the event.</summary>
        /// <value>The end time of the event.</value>
        public DateTime EndTime { get; }

        /// <summary>Gets the triggered rule.</summary>
        /// <value>The rule.</value>
        public RuleViewModel Rule { get; }

        /// <summary>Gets the detected object for the event.</summary>
        /// <value>The detected object for the event.</value>
        public DetectedObjectViewModel DetectedObject { get; init; }

        /// <summary>Gets the thumbnail.</summary>
        /// <value>The thumbnail.</value>
        public ThumbnailViewModel Thumbnail { get; }
    }
}
