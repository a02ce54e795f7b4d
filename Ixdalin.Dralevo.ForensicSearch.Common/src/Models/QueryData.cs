namespace Ixdalin.Dralevo.ForensicSearch.Common.Models;

/// <summary>
/// A search over the cameras of the given configs in a UTC time range.
/// </summary>
/// <param name="Configs">The configs, one per camera.</param>
/// <param name="StartTimeUtc">The start time in UTC.</param>
/// <param name="EndTimeUtc">The end time in UTC.</param>
public record QueryData(IEnumerable<CameraConfig> Configs, DateTime StartTimeUtc, DateTime EndTimeUtc);
