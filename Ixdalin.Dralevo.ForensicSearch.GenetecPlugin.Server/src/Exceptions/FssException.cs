using Ixdalin.Dralevo.ForensicSearch.Common.Models;
using Ixdalin.Dralevo.FssClient;

namespace Ixdalin.Dralevo.ForensicSearch.GenetecPlugin.Server.Exceptions;

/// <summary>
/// The forensic search server finished a search of <see cref="Camera"/> with an error.
/// </summary>
public class FssException(Camera camera, SessionError error, string message) : Exception(message)
{
    public Camera Camera { get; } = camera;

    public SessionError Error { get; } = error;
}
