using System.Collections.ObjectModel;
using Ixdalin.Dralevo.ForensicSearch.Common.Exceptions;
using Ixdalin.Dralevo.ForensicSearch.Common.Models;
using Ixdalin.Dralevo.ForensicSearch.Common.Services;
using Ixdalin.Dralevo.ForensicSearch.Common.Translation;

namespace Ixdalin.Dralevo.ForensicSearch.GenetecPlugin.Common.Services;

/// <summary>
/// The status of each camera of the search, kept for the error page and the side menu. A server error marks the
/// cameras it names (matched by id), or all tracked cameras when it names none.
/// </summary>
public sealed class DefaultCameraStatusService : ICameraStatusService
{
    private readonly Dictionary<Camera, CameraReport> reports = [];

    /// <inheritdoc />
    public IReadOnlyDictionary<Camera, CameraReport> CameraReports => new ReadOnlyDictionary<Camera, CameraReport>(this.reports);

    /// <inheritdoc />
    public bool IsAllCameraStatusError => this.reports.Count > 0 && this.reports.Values.All(r => r.Status == CameraStatus.Error);

    /// <inheritdoc />
    public bool IsAllCameraStatusOk => this.reports.Values.All(r => r.Status == CameraStatus.Ok);

    /// <inheritdoc />
    public bool IsNoneCameraStatusUnknown => this.reports.Values.All(r => r.Status != CameraStatus.Unknown);

    /// <inheritdoc />
    public void AddReports(IEnumerable<Camera> cameras)
    {
        foreach (var camera in cameras)
        {
            this.reports.TryAdd(camera, new CameraReport(CameraStatus.Unknown, string.Empty));
        }
    }

    /// <inheritdoc />
    public void UpdateReport(Camera camera, CameraStatus status, string details) => this.reports[camera] = new CameraReport(status, details);

    /// <inheritdoc />
    public void ClearReports() => this.reports.Clear();

    /// <inheritdoc />
    /// <remarks>The cameras are then pending: a search for them is about to run.</remarks>
    public void ResetCameraStatus(IEnumerable<Camera> cameras)
    {
        foreach (var camera in cameras)
        {
            this.reports[camera] = new CameraReport(CameraStatus.Pending, string.Empty);
        }
    }

    /// <inheritdoc />
    public void HandleServerException(ServerException ex)
    {
        ArgumentNullException.ThrowIfNull(ex);
        foreach (var error in ex.ErrorData ?? [new ErrorData([], ErrorType.FssNotReachable)])
        {
            var details = error.ErrorType switch
            {
                ErrorType.MissingData => Strings.DefaultCameraStatusService_Label_ErrorMissingData,
                ErrorType.SearchError => Strings.DefaultCameraStatusService_Label_ErrorSearch,
                _ => Strings.DefaultCameraStatusService_Label_ErrorServer,
            };
            var ids = error.AffectedCameras.Select(c => c.Id).ToHashSet();
            foreach (var camera in this.reports.Keys.Where(c => ids.Count == 0 || ids.Contains(c.Id)).ToList())
            {
                this.reports[camera] = new CameraReport(CameraStatus.Error, details);
            }
        }
    }

    /// <inheritdoc />
    public void RemoveReport(Camera camera) => this.reports.Remove(camera);
}
