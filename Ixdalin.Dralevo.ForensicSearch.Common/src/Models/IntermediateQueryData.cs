/*
 * Bundles the inputs for one forensic query: the cameras, an optional UTC time window, per-camera
 * configurations and the selected attributes. The constructor stores the given references as
 * passed, and public setters leave every value open to later changes.
 */
using System;
using System.Collections.Generic;

namespace Ixdalin.Dralevo.ForensicSearch.Common.Models
{
    public class IntermediateQueryData
    {
        public IntermediateQueryData(IReadOnlyCollection<Camera> cameras,
            DateTime? startTimeUtc,
            DateTime? endTimeUtc,
            IReadOnlyCollection<CameraAndConfig> configs,
            SelectedAttributes selectedAttributes)
        {
            Cameras = cameras;
            StartTimeUtc = startTimeUtc;
            EndTimeUtc = endTimeUtc;
            Configs = configs;
            SelectedAttributes = selectedAttributes;
        }

        public IReadOnlyCollection<Camera> Cameras { get; set; }
        /// <summary>
        /// Both bounds are nullable, so either end of the time window may be absent.
        /// </summary>
        public DateTime? StartTimeUtc { get; set; }
        public DateTime? EndTimeUtc { get; set; }
        public IReadOnlyCollection<CameraAndConfig> Configs { get; set; }
        public SelectedAttributes SelectedAttributes { get; set; }
    }
}
