using Ixdalin.Dralevo.ForensicSearch.Common.Models;

namespace Ixdalin.Dralevo.ForensicSearch.Common.Extensions;

/// <summary>
/// Camera extensions
/// </summary>
public static class CameraExtensions
{
    /// <summary>
    /// Wraps a single camera as a sequence, for calls that take the affected cameras.
    /// </summary>
    /// <param name="camera">The camera.</param>
    /// <returns>A sequence holding only <paramref name="camera"/>.</returns>
    public static IEnumerable<Camera> AsEnumerable(this Camera camera) => [camera];
}
