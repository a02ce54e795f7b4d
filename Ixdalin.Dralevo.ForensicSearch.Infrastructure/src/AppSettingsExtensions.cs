using Ixdalin.Dralevo.ForensicSearch.Common;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Options;

namespace Ixdalin.Dralevo.ForensicSearch.Infrastructure;

public static class AppSettingsExtensions
{
    /// <summary>
    /// Registers <see cref="AppSettings"/> as options (IOptions&lt;AppSettings&gt;); the caller binds
    /// them to its configuration, where the ports come from FSS_BIND_PORT and FSS_RTSP_PORT.
    /// </summary>
    public static OptionsBuilder<AppSettings> AddAppSettings(this IServiceCollection services) =>
        services.AddOptions<AppSettings>();
}
