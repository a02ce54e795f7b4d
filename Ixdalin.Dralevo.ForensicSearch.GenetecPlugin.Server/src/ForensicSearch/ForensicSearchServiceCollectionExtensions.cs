using Ixdalin.Dralevo.ForensicSearch.GenetecPlugin.Server;
using Ixdalin.Dralevo.ForensicSearch.Infrastructure.ForensicSearch.Interfaces;
using Ixdalin.Dralevo.ForensicSearch.Infrastructure.ForensicSearch.RtspServer;
using Ixdalin.Dralevo.Rtsp.Common;
using Microsoft.Extensions.DependencyInjection;

namespace Ixdalin.Dralevo.ForensicSearch.Infrastructure.ForensicSearch;

public static class ForensicSearchServiceCollectionExtensions
{
    /// <summary>
    /// Registers the searches on the forensic search server (a search handler per query scope)
    /// and the RTSP app that replays the archive to it.
    /// </summary>
    public static IServiceCollection AddForensicSearchHandling(this IServiceCollection services)
    {
        services.AddScoped<ISearchHandler, FssSearchHandler>();
        services.AddSingleton<IRtspApp, GenetecRtspApp>();

        return services;
    }
}
