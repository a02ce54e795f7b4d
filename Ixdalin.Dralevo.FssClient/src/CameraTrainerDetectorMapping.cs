/*
 * Names a set of detector ids and gives the record equality by content, so two mappings built from
 * equal names and equal id lists match.
 */
using System;
using System.Collections.ObjectModel;

namespace Ixdalin.Dralevo.FssClient;

public record CameraTrainerDetectorMapping(
                                            string Name,
                                            Collection<long> DetectorIds)
{
    /// <summary>
    /// Equality is decided by comparing hash codes; a null other gives false, since the int never
    /// equals null.
    /// </summary>
    public virtual bool Equals(CameraTrainerDetectorMapping other)
            => GetHashCode() == other?.GetHashCode();

    /// <summary>
    /// Name and then each id are folded in order, so the same ids in another order hash
    /// differently; a null and an empty DetectorIds hash the same.
    /// </summary>
    public override int GetHashCode()
    {
        var hash = new HashCode();
        hash.Add(Name);
        if (DetectorIds != null)
        {
            foreach (var detectorId in DetectorIds)
            {
                hash.Add(detectorId);
            }
        }

        return hash.ToHashCode();
    }
}
