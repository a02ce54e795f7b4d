using Ixdalin.Dralevo.ForensicSearch.Common.Models;
using Ixdalin.Dralevo.ForensicSearch.Common.ViewModels;

namespace Ixdalin.Dralevo.ForensicSearch.Common.Extensions;

/// <summary>
/// Detected object extensions
/// </summary>
public static class DetectedObjectExtensions
{
    /// <summary>
    /// Create View Model corresponding to detected object model, one attribute item per attribute value
    /// </summary>
    /// <param name="m">The detected object model</param>
    /// <returns>Detected object view model</returns>
    public static DetectedObjectViewModel ToViewModel(this DetectedObject m)
    {
        ArgumentNullException.ThrowIfNull(m);

        return new DetectedObjectViewModel(m.Id, m.BoundingBox.ToViewModel(), m.Category,
            m.Attributes.Select(a => a.ToItemViewModel()).ToList().AsReadOnly());
    }

    /// <summary>
    /// Create detected object model from a detected object view model, with the included value of
    /// each attribute item that has one
    /// </summary>
    /// <param name="vm">The detected object view model</param>
    /// <returns>Detected object model</returns>
    public static DetectedObject ToModel(this DetectedObjectViewModel vm)
    {
        ArgumentNullException.ThrowIfNull(vm);

        IReadOnlyCollection<AttributeValue> attributes = vm.Attributes is null
            ? []
            : vm.Attributes.Where(a => a.IncludedValue is not null).Select(a => a.IncludedValue.ToModel()).ToList().AsReadOnly();
        return new DetectedObject(vm.Id, vm.BoundingBox.ToModel(), vm.Category, attributes);
    }
}
