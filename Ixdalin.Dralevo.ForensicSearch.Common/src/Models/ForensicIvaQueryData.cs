using System;
using System.Collections.Generic;

namespace Ixdalin.Dralevo.ForensicSearch.Common.Models;

/// <summary>
/// Represents the query data for forensic intelligent video analytics (IVA).
/// </summary>
/// <param name="Cameras">The collection of <see cref="Camera"/> instances representing the cameras to be queried.</param>
/// <param name="StartTimeUtc">The start time for the query in UTC format.</param>
/// <param name="EndTimeUtc">The end time for the query in UTC format.</param>
/// <param name="Configs">The configuration settings for the cameras.</param>
public record ForensicIvaQueryData(
    ICollection<Camera> Cameras,
    DateTime StartTimeUtc,
    DateTime EndTimeUtc,
    IDictionary<Guid, CameraConfig> Configs) : IQueryData;
