namespace Ixdalin.Dralevo.ForensicSearch.Common.Models;

/// <summary>
/// The status of a camera in a search. Unknown is the default.
/// </summary>
public enum CameraStatus
{
    Unknown,
    Pending,
    Working,
    Ok,
    Error,
}
