using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Logging;

namespace Ixdalin.Dralevo.ForensicSearch.Infrastructure.ForensicSearch.RtspServer;

public static class ServiceCollectionExtensions
{
    /// <summary>
    /// Registers the RTSP metadata server (a singleton, disposed with the container) with the
    /// options <paramref name="configure"/> sets from a <typeparamref name="TDependency"/> of the
    /// container. Its apps are registered and it is started by whoever runs it.
    /// </summary>
    public static IServiceCollection AddRtspMetadataServer<TDependency>(
        this IServiceCollection services,
        Action<RtspMetadataServerOptions, TDependency> configure)
        where TDependency : notnull
    {
        services.AddSingleton(s =>
        {
            var options = new RtspMetadataServerOptions();
            configure(options, s.GetRequiredService<TDependency>());
            return new RtspMetadataServer.RtspServer(
                options.Endpoint,
                options.Credentials,
                options.UseTls,
                s.GetService<ILogger<RtspMetadataServer.RtspServer>>());
        });

        return services;
    }
}
