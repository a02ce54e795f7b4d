using Genetec.Sdk;
using Ixdalin.Dralevo.ForensicSearch.Common.Services;
using Ixdalin.Dralevo.ForensicSearch.Common.Wrapper;

namespace Ixdalin.Dralevo.ForensicSearch.Client;

/// <summary>Gives each caller its own player control over the host's player.</summary>
public sealed class ExternalUserControlService(IEngine engine) : IExternalUserControlService
{
    public MediaPlayer GetMediaPlayer() => new HostMediaPlayer(engine);
}
