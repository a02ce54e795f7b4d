using Genetec.Sdk.Diagnostics.Logging.Core;
using Microsoft.Extensions.Logging;

namespace Ixdalin.Dralevo.CommonGenetec.Services;

/// <summary>
/// Private marker type whose instance owns the scope of the fallback instance logger.
/// </summary>
internal sealed record LoggerScopeKey;

/// <summary>
///     This class provides a logger to write messages into the Genetec log.
///     Whether a log level is enabled is taken from the Genetec logger.
///     Each log level is written at the matching Genetec level;
///     critical messages are written with fatal log level.
/// </summary>
/// <seealso cref="Microsoft.Extensions.Logging.ILogger" />
internal sealed class GenetecLogger(string className) : ILogger, IDisposable
{
    private const string Identifier = "Ixdalin";

    /// <summary>
    /// Searches only loaded assemblies whose names start with the identifier, comparing
    /// case-sensitively; types that cannot be loaded here (e.g. WPF types without the desktop
    /// runtime) are skipped. If no type's full name equals the category, an instance logger is created
    /// under the category name.
    /// </summary>
    private readonly Logger m_logger = AppDomain.CurrentDomain.GetAssemblies()
                                           .Where(a => a.GetName().Name.StartsWith(
                                                          Identifier,
                                                          StringComparison.InvariantCulture))
                                           .SelectMany(a => { try { return a.GetTypes(); } catch (System.Reflection.ReflectionTypeLoadException e) { return e.Types.OfType<Type>().ToArray(); } })
                                           .FirstOrDefault(t =>
                                                               t.FullName == className)
                                       is { } type
                                           ? Logger.CreateClassLogger(type)
                                           // create instance logger with a private marker instance, as the class
                                           // cannot be accessed from outside during initialization phase of the plugin
                                           : Logger.CreateInstanceLogger(new LoggerScopeKey(), className);

    /// <summary>
    /// The category logger owns this platform logger and releases it here.
    /// </summary>
    public void Dispose() => m_logger?.Dispose();

    /// <summary>
    /// Scopes are not supported; callers receive null and must allow for it.
    /// </summary>
    public IDisposable? BeginScope<TState>(TState state) => null;

    /// <summary>
    /// Levels with no matching platform severity, such as None, report disabled.
    /// </summary>
    public bool IsEnabled(LogLevel logLevel) =>
        logLevel switch
        {
            LogLevel.Trace => m_logger.IsPerformanceEnabled,
            LogLevel.Debug => m_logger.IsDebugEnabled,
            LogLevel.Information => m_logger.IsInformationEnabled,
            LogLevel.Warning => m_logger.IsWarningEnabled,
            LogLevel.Error => m_logger.IsErrorEnabled,
            LogLevel.Critical => m_logger.IsFatalEnabled,
            _ => false
        };

    public void Log<TState>(
        LogLevel logLevel,
        EventId eventId,
        TState state,
        Exception? exception,
        Func<TState, Exception?, string> formatter)
    {
        if (formatter == null)
        {
            throw new ArgumentNullException(nameof(formatter));
        }

        // The formatter runs before any level check, so formatting cost is paid even for disabled
        // levels.
        var message = formatter(state, exception);

        // Null or empty messages are dropped even when an exception is attached.
        if (string.IsNullOrEmpty(message))
        {
            return;
        }

        // Unknown levels and None fall through and write nothing.
        switch (logLevel)
        {
            case LogLevel.Trace:
                m_logger.TracePerformance(exception, message);
                break;
            case LogLevel.Debug:
                m_logger.TraceDebug(exception, message);
                break;
            case LogLevel.Information:
                m_logger.TraceInformation(exception, message);
                break;
            case LogLevel.Warning:
                m_logger.TraceWarning(exception, message);
                break;
            case LogLevel.Error:
                m_logger.TraceError(exception, message);
                break;
            case LogLevel.Critical:
                m_logger.TraceFatal(exception, message);
                break;
        }
    }
}
