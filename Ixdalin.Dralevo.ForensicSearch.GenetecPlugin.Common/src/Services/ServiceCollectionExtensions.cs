using Genetec.Sdk;
using Ixdalin.Dralevo.ForensicSearch.Common.Services;
using Microsoft.Extensions.DependencyInjection;

namespace Ixdalin.Dralevo.ForensicSearch.GenetecPlugin.Common.Services;

public static class ServiceCollectionExtensions
{
    /// <summary>
    /// Registers the client's services over the host engine: cameras, queries to the role, storage, user, connection,
    /// camera statuses, bookmarks and LPR validation. The caller adds the IMessenger, logging and the WPF services.
    /// </summary>
    public static IServiceCollection AddGenetecClientServices(this IServiceCollection services, IEngine engine)
    {
        services.AddSingleton(engine);
        services.AddSingleton<ICameraService, GenetecCameraService>();
        services.AddSingleton<IQueryService, GenetecQueryService>();
        services.AddSingleton<IStorageService, GenetecStorageService>();
        services.AddSingleton<IUserService, GenetecUserService>();
        services.AddSingleton<IConnectionService<IEngine>, GenetecConnectionService>();
        services.AddSingleton<ICameraStatusService, DefaultCameraStatusService>();
        services.AddSingleton<IBookmarkService, GenetecBookmarkService>();
        services.AddSingleton<ILprConfigurationService, GenetecLprConfigurationService>();
        return services;
    }
}
