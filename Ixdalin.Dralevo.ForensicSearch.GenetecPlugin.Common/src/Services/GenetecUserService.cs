using Genetec.Sdk;
using Ixdalin.Dralevo.ForensicSearch.Common.Services;

namespace Ixdalin.Dralevo.ForensicSearch.GenetecPlugin.Common.Services;

/// <summary>The user the engine is logged on as.</summary>
public sealed class GenetecUserService(IEngine engine) : IUserService
{
    /// <inheritdoc />
    public string CurrentUsername => engine.UserName;

    /// <inheritdoc />
    /// <remarks>A public entry is owned by this form of the name, so it never takes the key of the user's private one.</remarks>
    public string PublicUsername => $"{engine.UserName} (public)";
}
