using System;
using System.Collections.Generic;

namespace Ixdalin.Dralevo.ForensicSearch.Common.Models;

/// <summary>
/// Holds the configurations for the plugin like version and cameras.
/// </summary>
/// <param name="Version">Contains the version of the plugin itself.</param>
/// <param name="ServerClientCommunicationVersion">Contains the communication version between server and client to ensure compatibility between.</param>
/// <param name="CamerasToStore">A collection of cameras to store.</param>
/// <param name="LprConfiguration">Contains the configuration for the LPR feature.</param>
public record PluginConfig(
    Version Version,
    Version ServerClientCommunicationVersion,
    ICollection<Camera>? CamerasToStore = null,
    LprConfig? LprConfiguration = null
);
