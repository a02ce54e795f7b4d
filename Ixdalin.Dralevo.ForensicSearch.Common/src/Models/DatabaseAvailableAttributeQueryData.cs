using System;
using System.Collections.Generic;
using System.Linq;

namespace Ixdalin.Dralevo.ForensicSearch.Common.Models;

/// <summary>
/// Represents the query data for available database attributes.
/// </summary>
/// <param name="Cameras">The collection of <see cref="Camera"/> instances representing the cameras to be queried.</param>
/// <param name="StartTimeUtc">The start time of the query in UTC format.</param>
/// <param name="EndTimeUtc">The end time of the query in UTC format.</param>
public sealed record DatabaseAvailableAttributeQueryData(
    ICollection<Camera> Cameras,
    DateTime StartTimeUtc,
    DateTime EndTimeUtc) : IQueryData
{
    /// <summary>
    /// Determines whether this instance and another instance contain the same cameras, in the same order, and the same time range.
    /// </summary>
    public bool Equals(DatabaseAvailableAttributeQueryData? other)
    {
        // SequenceEqual compares the camera lists element by element and in order. Two queries
        // with the same cameras listed in a different order are therefore unequal.
        return other is not null
            && Cameras.SequenceEqual(other.Cameras)
            && StartTimeUtc == other.StartTimeUtc
            && EndTimeUtc == other.EndTimeUtc;
    }

    /// <summary>
    /// Returns a hash code based on the cameras and the time range.
    /// </summary>
    public override int GetHashCode()
    {
        var hash = 1798994502;
        foreach (var camera in Cameras)
        {
            // The hash combines cameras in list order to match the order-sensitive Equals, so keep
            // the two in step. In the default unchecked context, overflow wraps instead of
            // throwing.
            hash = hash * -1521134295 + camera.GetHashCode();
        }
        hash = hash * -1521134295 + StartTimeUtc.GetHashCode();
        hash = hash * -1521134295 + EndTimeUtc.GetHashCode();
        return hash;
    }

    /// <summary>
    /// Returns a string representation of the <see cref="DatabaseAvailableAttributeQueryData"/> instance.
    /// </summary>
    public override string ToString()
    {
        return $"Cameras: {{{string.Join(", ", Cameras.Select(x => x.Id))}}}, StartTimeUtc: {StartTimeUtc}, EndTimeUtc: {EndTimeUtc}";
    }
}
