using Ixdalin.Dralevo.ForensicSearch.Common.Services;
using Ixdalin.Dralevo.ForensicSearch.Infrastructure.ForensicSearch.Interfaces;
using Microsoft.Extensions.DependencyInjection;

namespace Ixdalin.Dralevo.ForensicSearch.Infrastructure.Data;

public static class DatabaseServiceCollectionExtensions
{
    /// <summary>
    /// Registers the SQLite storage and observation connections, each once as a singleton: resolving
    /// IDatabaseConnection gives both (DatabaseManagerCore connects and cleans up each), and their own
    /// interfaces give the same instances. The database queries are answered from the observations.
    /// </summary>
    public static IServiceCollection AddDatabase(this IServiceCollection services)
    {
        services.AddSingleton<IStorageDatabaseConnection, SqliteStorageDatabaseConnection>();
        services.AddSingleton<IObservationDatabaseConnection, SqliteObservationDatabaseConnection>();
        services.AddSingleton<IDatabaseConnection>(provider => provider.GetRequiredService<IStorageDatabaseConnection>());
        services.AddSingleton<IDatabaseConnection>(provider => provider.GetRequiredService<IObservationDatabaseConnection>());
        services.AddSingleton<IDatabaseQueryHandler, DatabaseQueryHandler>();
        return services;
    }
}
