using Ixdalin.Dralevo.CommonGenetec.Services;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.DependencyInjection.Extensions;
using Microsoft.Extensions.Logging;

namespace Ixdalin.Dralevo.CommonGenetec.Extensions;

public static class LoggingBuilderExtensions
{
    /// <summary>
    /// Adds the <see cref="GenetecLoggerProvider"/>, so log messages are also written to the Genetec log. Adding it
    /// twice registers it once.
    /// </summary>
    public static ILoggingBuilder AddGenetec(this ILoggingBuilder builder)
    {
        builder.Services.TryAddEnumerable(ServiceDescriptor.Singleton<ILoggerProvider, GenetecLoggerProvider>());
        return builder;
    }
}
