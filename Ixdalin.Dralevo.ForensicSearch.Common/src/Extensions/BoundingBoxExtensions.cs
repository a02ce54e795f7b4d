using Ixdalin.Dralevo.ForensicSearch.Common.Models;
using Ixdalin.Dralevo.ForensicSearch.Common.ViewModels;

namespace Ixdalin.Dralevo.ForensicSearch.Common.Extensions;

/// <summary>
/// Bounding box extensions
/// </summary>
public static class BoundingBoxExtensions
{
    /// <summary>
    /// Create View Model corresponding to bounding box model
    /// </summary>
    /// <param name="m">The bounding box model</param>
    /// <returns>Bounding box view model</returns>
    /// <exception cref="ArgumentNullException">Some argument is <c>null</c></exception>
    public static BoundingBoxViewModel ToViewModel(this BoundingBox m)
    {
        if (m == null)
            throw new ArgumentNullException(nameof(m));

        // Left, Top, Width and Height pass through unchanged, with no scaling or clamping.
        return new BoundingBoxViewModel(m.Left, m.Top, m.Width, m.Height);
    }

    /// <summary>
    /// Create Bounding box model from a bounding box view model
    /// </summary>
    /// <param name="vm">The bounding box view model</param>
    /// <returns>Bounding box model</returns>
    /// <exception cref="ArgumentNullException">Some argument is <c>null</c></exception>
    public static BoundingBox ToModel(this BoundingBoxViewModel vm)
    {
        if (vm is null)
            throw new ArgumentNullException(nameof(vm));

        // Inverse of ToViewModel with the same four values in the same order, so a round trip
        // keeps them.
        return new BoundingBox(vm.Left, vm.Top, vm.Width, vm.Height);
    }
}
