using Ixdalin.Dralevo.ForensicSearch.Common.Exceptions;
using Ixdalin.Dralevo.ForensicSearch.Common.Models;

namespace Ixdalin.Dralevo.ForensicSearch.Common.Services;

/// <summary>Provides access to camera statuses and methods to update them</summary>
public interface ICameraStatusService
{
    /// <summary>Statuses of cameras</summary>
    IReadOnlyDictionary<Camera, CameraReport> CameraReports { get; }

    /// <summary>True if all cameras have CameraStatus.Error status</summary>
    bool IsAllCameraStatusError { get; }

    /// <summary>True if all cameras have CameraStatus.Ok status</summary>
    bool IsAllCameraStatusOk { get; }

    /// <summary>True if none cameras have CameraStatus.Unknown status</summary>
    bool IsNoneCameraStatusUnknown { get; }

    /// <summary>Adds reports to be tracked based on the cameras passed</summary>
    /// <param name="cameras">Cameras to base report on</param>
    void AddReports(IEnumerable<Camera> cameras);

    /// <summary>Updates status and details of report for given camera</summary>
    /// <param name="camera">Camera that report is for</param>
    /// <param name="status">New status</param>
    /// <param name="details">New details</param>
    void UpdateReport(Camera camera, CameraStatus status, string details);

    /// <summary>Removes all tracked reports, resetting this service</summary>
    void ClearReports();

    /// <summary>Resets status and details of report for given cameras</summary>
    /// <param name="cameras">Cameras that need reset</param>
    void ResetCameraStatus(IEnumerable<Camera> cameras);

    /// <summary>Handles a server exception by updating the necessary status and details</summary>
    /// <param name="ex">Exception to handle</param>
    void HandleServerException(ServerException ex);

    /// <summary>Removes a given report from tracking</summary>
    /// <param name="camera">Camera that the report is for</param>
    void RemoveReport(Camera camera);
}
