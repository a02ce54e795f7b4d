using Ixdalin.Dralevo.ForensicSearch.Infrastructure.Metadata.Services;
using Microsoft.Extensions.DependencyInjection;

namespace Ixdalin.Dralevo.ForensicSearch.Infrastructure.Metadata;

public static class MetadataServiceCollectionExtensions
{
    /// <summary>Registers the IMetadataHandler that stores the objects of VCD frames as observations.</summary>
    public static IServiceCollection AddMetadataHandling(this IServiceCollection services)
    {
        services.AddSingleton<IMetadataHandler, VcdMetadataHandler>();
        return services;
    }
}
