using System;
using System.Collections.Generic;

namespace Ixdalin.Dralevo.ForensicSearch.Common.Models;

/// <summary>
/// Represents the query data for retrieving forensic configuration.
/// </summary>
/// <param name="Cameras">The collection of <see cref="Camera"/> instances representing the cameras to be queried.</param>
/// <param name="StartTimeUtc">The start time of the query in UTC format.</param>
/// <param name="EndTimeUtc">The end time of the query in UTC format.</param>
public record ForensicConfigQueryData(
    ICollection<Camera> Cameras,
    DateTime StartTimeUtc,
    DateTime EndTimeUtc) : IQueryData;
