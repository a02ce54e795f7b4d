using Ixdalin.Dralevo.ForensicSearch.Common.Models;
using Ixdalin.Dralevo.ForensicSearch.Common.ViewModels;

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

    /// <summary>
    /// Create View Model corresponding to camera model
    /// </summary>
    /// <param name="m">The camera model</param>
    /// <returns>Camera view model</returns>
    public static CameraViewModel ToViewModel(this Camera m)
    {
        ArgumentNullException.ThrowIfNull(m);

        return new CameraViewModel(m.Id, m.Name, m.Type);
    }

    /// <summary>
    /// Create camera model from a camera view model. The view model carries only id, name and type,
    /// so the other members of the model are left unknown.
    /// </summary>
    /// <param name="vm">The camera view model</param>
    /// <returns>Camera model</returns>
    public static Camera ToModel(this CameraViewModel vm)
    {
        ArgumentNullException.ThrowIfNull(vm);

        return new Camera(vm.Id, vm.Name, vm.Type, null, null, null, null);
    }
}
