using Ixdalin.Dralevo.ForensicSearch.Common.Models;

namespace Ixdalin.Dralevo.ForensicSearch.Common.Services;

/// <summary>Validates LPR configurations</summary>
public interface ILprConfigurationService
{
    /// <summary>Validates an LPR configuration</summary>
    /// <param name="data">Configuration to validate</param>
    /// <param name="id">Id of the configuration to validate</param>
    /// <returns>Results of validation</returns>
    Task<LprConfigResult> ValidateConfigurationAsync(LprConfigData data, Guid id);
}
