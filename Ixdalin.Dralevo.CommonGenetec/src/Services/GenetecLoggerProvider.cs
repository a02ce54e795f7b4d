/*
 * Creates a GenetecLogger for each requested category, records it in a shared list under a lock,
 * and disposes every recorded logger when the provider is disposed.
 */
using Microsoft.Extensions.Logging;

namespace Ixdalin.Dralevo.CommonGenetec.Services;

/// <summary>
///     This class provides a logger factory for Genetec Loggers.
/// </summary>
[ProviderAlias(nameof(Genetec))]
public sealed class GenetecLoggerProvider : ILoggerProvider
{
    private readonly IList<GenetecLogger> m_loggers = new List<GenetecLogger>();

    public ILogger CreateLogger(string categoryName)
    {
        var logger = new GenetecLogger(categoryName);

        // The lock keeps concurrent CreateLogger and Dispose calls from altering the list at once;
        // repeated categories still add separate entries.
        lock (m_loggers)
        {
            m_loggers.Add(logger);
        }

        return logger;
    }

    public void Dispose()
    {
        lock (m_loggers)
        {
            foreach (var logger in m_loggers)
            {
                logger.Dispose();
            }
        }

        GC.SuppressFinalize(this);
    }
}
