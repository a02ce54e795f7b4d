using Ixdalin.Dralevo.ForensicSearch.Common.Models;

namespace Ixdalin.Dralevo.ForensicSearch.GenetecPlugin.Server.Exceptions;

/// <summary>
/// The archive holds no metadata of <see cref="Camera"/> to search.
/// </summary>
public class MissingDataException(Camera camera, string message) : Exception(message)
{
    public Camera Camera { get; } = camera;
}
