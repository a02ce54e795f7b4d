using Ixdalin.Dralevo.ForensicSearch.Common.Models;
using Ixdalin.Dralevo.ForensicSearch.Common.ViewModels;

namespace Ixdalin.Dralevo.ForensicSearch.Common.Extensions;

/// <summary>
/// Attribute value extensions
/// </summary>
public static class AttributeValueExtensions
{
    /// <summary>
    /// Create View Model of an attribute value
    /// </summary>
    /// <param name="m">Attribute value to convert</param>
    /// <returns>Attribute value view model.</returns>
    /// <exception cref="ArgumentNullException">Some argument is <c>null</c></exception>
    public static AttributeItemViewModel ToItemViewModel(this AttributeValue m)
    {
        if (m == null)
            throw new ArgumentNullException(nameof(m));

        // The view model is keyed by m.Key and built from m alone.
        AttributeItemViewModel vm = new(m.Key, [m]);

        // Marks the entry whose Value equals m.Value as included; stays null if none matches.
        vm.IncludedValue = vm.Values.FirstOrDefault(v => v.Value == m.Value);

        return vm;
    }

    /// <summary>
    /// Convert an Attribute View Model into an attribute value
    /// </summary>
    /// <param name="vm"></param>
    /// <returns></returns>
    /// <exception cref="ArgumentNullException">Some argument is <c>null</c></exception>
    public static AttributeValue ToModel(this AttributeValueViewModel vm)
    {
        if (vm == null)
            throw new ArgumentNullException(nameof(vm));

        // Only Key and Value carry over into the model.
        return new AttributeValue(vm.Key, vm.Value);
    }
}
