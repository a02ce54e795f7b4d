namespace Ixdalin.Dralevo.ForensicSearch.Common.Models;

/// <summary>
/// Holds the configurations for the feature LPR.
/// </summary>
/// <param name="RestPort">The REST port for LPR service to be used.</param>
/// <param name="LprEffectiveV1Address">Contains the address of the LPR service necessary to perform calls to own V1 REST API.</param>
/// <param name="LprEffectiveV2Address">Contains the address of the LPR service necessary to perform calls to own V2 REST API.</param>
/// <param name="Enabled">A flag for LPR checkbox</param>
public record LprConfig(int RestPort, string LprEffectiveV1Address, string LprEffectiveV2Address, bool Enabled);
