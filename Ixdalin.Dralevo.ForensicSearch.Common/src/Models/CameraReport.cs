namespace Ixdalin.Dralevo.ForensicSearch.Common.Models;

/// <summary>
/// A status with details.
/// </summary>
/// <param name="Status">Status info.</param>
/// <param name="Details">Details info.</param>
public record CameraReport(CameraStatus Status, string Details);
