using Ixdalin.Dralevo.ForensicSearch.Common.Models;

namespace Ixdalin.Dralevo.ForensicSearch.Common.Services;

/// <summary>Service that provides the cameras of the video-management system, their recordings and thumbnails</summary>
public interface ICameraService
{
    /// <summary>Retrieves the camera tree: the root containers with their sub-containers and cameras</summary>
    /// <param name="manufacturer">Manufacturer the cameras must have; null for any</param>
    /// <param name="metadataTypes">Metadata types the cameras must record; none for any</param>
    /// <returns>Root containers of the camera tree</returns>
    Task<IReadOnlyCollection<Container>> GetCamerasAsync(Manufacturer? manufacturer = null, params MetadataType[] metadataTypes);

    /// <summary>Retrieves the cameras as a flat list, without their containers</summary>
    /// <param name="manufacturer">Manufacturer the cameras must have; null for any</param>
    /// <param name="metadataTypes">Metadata types the cameras must record; none for any</param>
    /// <returns>All matching cameras</returns>
    Task<IReadOnlyCollection<Camera>> GetCamerasFlatAsync(Manufacturer? manufacturer = null, params MetadataType[] metadataTypes);

    /// <summary>Finds the first recorded moment of a camera in a time range</summary>
    /// <param name="camera">Camera to look at</param>
    /// <param name="startTimeUtc">Start of the range in UTC</param>
    /// <param name="endTimeUtc">End of the range in UTC</param>
    /// <returns>First recording time in UTC, or null when nothing is recorded in the range</returns>
    Task<DateTime?> GetFirstRecordingTimeUtcInRangeAsync(Camera camera, DateTime startTimeUtc, DateTime endTimeUtc);

    /// <summary>Retrieves a still image of a camera</summary>
    /// <param name="camera">Camera to take the image from</param>
    /// <param name="timeUtc">Time of the image in UTC</param>
    /// <param name="width">Maximum width of the image in pixels</param>
    /// <param name="allowFuzzyTiming">True if a frame near the time will do</param>
    /// <param name="ct">Cancellation token that can cancel this action</param>
    /// <returns>Encoded image, or null when none is available</returns>
    Task<byte[]?> GetThumbnailAsync(Camera camera, DateTime timeUtc, int width = 10000, bool allowFuzzyTiming = false,
        CancellationToken ct = default);
}
