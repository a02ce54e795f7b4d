using Genetec.Sdk;
using Ixdalin.Dralevo.ForensicSearch.Common.Models;
using Ixdalin.Dralevo.ForensicSearch.Common.Services;

namespace Ixdalin.Dralevo.ForensicSearch.GenetecPlugin.Common.Services;

/// <summary>Has the role <c>id</c> check an LPR configuration (the LprConfigData request).</summary>
public sealed class GenetecLprConfigurationService(IEngine engine) : ILprConfigurationService
{
    /// <inheritdoc />
    public Task<LprConfigResult> ValidateConfigurationAsync(LprConfigData data, Guid id) =>
        engine.RequestManager.SendRequestAsync<LprConfigData, LprConfigResult>(id, data);
}
