/*
 * Registers the Genetec-specific implementations used by the server host. Most are singletons
 * shared across queries; the replay client and credential helper are transient, so each resolution
 * gets a new instance.
 */
using Ixdalin.Dralevo.ForensicSearch.Common.Services;
using Ixdalin.Dralevo.ForensicSearch.GenetecPlugin.Server.Services;
using Ixdalin.Dralevo.ForensicSearch.Infrastructure.ForensicSearch.Interfaces;
using Ixdalin.Dralevo.ForensicSearch.Infrastructure.ForensicSearch.RtspServer;
using Microsoft.Extensions.DependencyInjection;

namespace Ixdalin.Dralevo.ForensicSearch.GenetecPlugin.Server;

/// <summary>
/// Contains all Genetec specific services for DI.
/// </summary>
internal static class ServiceCollectionExtensions
{
    public static IServiceCollection AddGenetecServices(this IServiceCollection services)
    {
        // Built by a factory so the query handler receives the service provider itself and can
        // resolve other services when it needs them.
        services.AddSingleton<IQueryHandler>(s =>
        {
            return new GenetecQueryHandler(s.GetRequiredService<Microsoft.Extensions.Logging.ILogger<GenetecQueryHandler>>(), s);
        });
        services.AddSingleton<IClientCommunicator, GenetecClientCommunicator>();
        services.AddSingleton<IArchiveCommunicator, GenetecArchiveCommunicator>();
        services.AddSingleton<GenetecStorageHandler>();
        services.AddTransient<IReplayClient, GenetecReplayClient>();
        services.AddSingleton<ILprIngestionConnection, GenetecLprIngestionConnection>();
        services.AddTransient<ICredentialHelper, WindowsCredentialHelper>();
        services.AddSingleton<LprConfigHandler>();
        // Resolving IRestConnection returns the same singleton as ILprIngestionConnection, so an
        // LprConfig set by ServerPlugin on one is seen through the other.
        services.AddSingleton<IRestConnection>(s =>
        {
            return s.GetRequiredService<ILprIngestionConnection>();
        });

        return services;
    }
}
