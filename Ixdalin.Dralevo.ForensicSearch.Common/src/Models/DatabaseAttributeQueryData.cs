using System;
using System.Collections.Generic;
using System.Linq;

namespace Ixdalin.Dralevo.ForensicSearch.Common.Models;

/// <summary>
/// Represents the query data for database attribute searches.
/// </summary>
/// <param name="Cameras">The collection of <see cref="Camera"/> instances representing the cameras to be queried.</param>
/// <param name="StartTimeUtc">The start time for the query in UTC format.</param>
/// <param name="EndTimeUtc">The end time for the query in UTC format.</param>
/// <param name="SelectedAttributes">The attributes selected for the query.</param>
public record DatabaseAttributeQueryData(
    ICollection<Camera> Cameras,
    DateTime StartTimeUtc,
    DateTime EndTimeUtc,
    SelectedAttributes SelectedAttributes) : IQueryData
{
    /// <summary>
    /// Returns a string representation of the <see cref="DatabaseAttributeQueryData"/> instance.
    /// </summary>
    public override string ToString()
    {
        // Tripled braces write a literal brace around each list. Only camera Ids appear, so no
        // cameras gives "Cameras: {}". The times use the current culture's DateTime format.
        return $"Cameras: {{{string.Join(", ", Cameras.Select(x => x.Id))}}}, StartTimeUtc: {StartTimeUtc}, EndTimeUtc: {EndTimeUtc}, SelectedAttributes: {{{SelectedAttributes}}}";
    }
}
