namespace Ixdalin.Dralevo.ForensicSearch.Common.Models;

/// <summary>
/// One event found by a search. Equality covers camera, times, rule and detected object; the
/// snapshot is left out, so the same event sent twice (an intermediate result and the final list)
/// counts once in a set.
/// </summary>
/// <param name="Camera">The camera the event was found on.</param>
/// <param name="StartTime">The start time of the event.</param>
/// <param name="EndTime">The end time of the event.</param>
/// <param name="Rule">The triggered rule.</param>
/// <param name="DetectedObject">The detected object.</param>
/// <param name="Snapshot">The stored image of the event, if any.</param>
public record IvaEvent(
    Camera Camera,
    DateTime StartTime,
    DateTime EndTime,
    Rule Rule,
    DetectedObject DetectedObject,
    SnapShot? Snapshot = null)
{
    public virtual bool Equals(IvaEvent? other) =>
        other is not null
        && Camera == other.Camera
        && StartTime == other.StartTime
        && EndTime == other.EndTime
        && Rule == other.Rule
        && DetectedObject == other.DetectedObject;

    public override int GetHashCode() => HashCode.Combine(Camera, StartTime, EndTime, Rule, DetectedObject);
}
