using Microsoft.Extensions.Logging;
using Microsoft.Extensions.Logging.Abstractions;

namespace Ixdalin.Dralevo.Common;

/// <summary>
/// Process-wide logger factory for classes that are not created by dependency injection.
/// Loggers are created from the factory set at the time of the call; until one is set, they
/// discard everything.
/// </summary>
public static class StaticLogging
{
    /// <summary>
    /// Gets or sets the factory that every logger below is created from.
    /// </summary>
    public static ILoggerFactory LoggerFactory { get; set; } = NullLoggerFactory.Instance;

    /// <summary>
    /// Creates a logger whose category is the full name of <typeparamref name="T"/>.
    /// </summary>
    public static ILogger<T> CreateLogger<T>() => LoggerFactory.CreateLogger<T>();

    /// <summary>
    /// Creates a logger whose category is the full name of <paramref name="type"/>.
    /// </summary>
    public static ILogger CreateLogger(Type type) => LoggerFactory.CreateLogger(type);
}
