/*
 * Holds the detections for one rule id within a time span, with equality taken from a hash over
 * the times, the id and each detection.
 */
using System;
using System.Collections.ObjectModel;

namespace Ixdalin.Dralevo.FssClient;

public record IvaResult(DateTime StartTime, DateTime EndTime, uint RuleId, Collection<DetectionObject> Objects)
{
    /// <summary>
    /// Matching hash codes mean equal; null gives false.
    /// </summary>
    public virtual bool Equals(IvaResult other)
            => GetHashCode() == other?.GetHashCode();

    public override int GetHashCode()
    {
        var hash = new HashCode();
        hash.Add(StartTime);
        hash.Add(EndTime);
        hash.Add(RuleId);
        // Detections are hashed in order; a null and an empty list hash the same.
        if (Objects != null)
        {
            foreach (var detectionObject in Objects)
            {
                hash.Add(detectionObject);
            }
        }

        return hash.ToHashCode();
    }
}
