using Ixdalin.Dralevo.ForensicSearch.Common.Models;
using Ixdalin.Dralevo.ForensicSearch.Common.ViewModels;

namespace Ixdalin.Dralevo.ForensicSearch.Common.Extensions;

/// <summary>
/// Rule extensions
/// </summary>
public static class RuleExtensions
{
    /// <summary>
    /// Create View Model corresponding to rule model
    /// </summary>
    /// <param name="m">The rule model</param>
    /// <returns>Rule view model</returns>
    public static RuleViewModel ToViewModel(this Rule m)
    {
        ArgumentNullException.ThrowIfNull(m);

        return new RuleViewModel(m.Name, m.Type);
    }

    /// <summary>
    /// Create rule model from a rule view model
    /// </summary>
    /// <param name="vm">The rule view model</param>
    /// <returns>Rule model</returns>
    public static Rule ToModel(this RuleViewModel vm)
    {
        ArgumentNullException.ThrowIfNull(vm);

        return new Rule(vm.Name, vm.Type);
    }
}
