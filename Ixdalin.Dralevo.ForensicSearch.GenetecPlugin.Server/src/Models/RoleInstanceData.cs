using System;

namespace Ixdalin.Dralevo.ForensicSearch.GenetecPlugin.Server.Models;

/// <summary>
/// Role instance data
/// </summary>
/// <param name="RoleGuid">Guid of the role entity</param>
public record RoleInstanceData(Guid RoleGuid);
