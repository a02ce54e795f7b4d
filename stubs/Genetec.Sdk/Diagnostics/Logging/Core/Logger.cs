// Stand-in of the host SDK (Genetec.Sdk): the host's logger. It writes each message, with its level, the logger's
// name and the exception, to the console (standard error, so that a host program's answers on standard output stay
// apart). Every level is enabled; a disposed logger writes nothing.
namespace Genetec.Sdk.Diagnostics.Logging.Core;

public sealed class Logger : IDisposable
{
    private readonly string name;
    private volatile bool disposed;

    private Logger(string name)
    {
        this.name = name;
    }

    public bool IsPerformanceEnabled => !this.disposed;

    public bool IsDebugEnabled => !this.disposed;

    public bool IsInformationEnabled => !this.disposed;

    public bool IsWarningEnabled => !this.disposed;

    public bool IsErrorEnabled => !this.disposed;

    public bool IsFatalEnabled => !this.disposed;

    /// <summary>A logger named after the type.</summary>
    public static Logger CreateClassLogger(Type type)
    {
        ArgumentNullException.ThrowIfNull(type);
        return new Logger(type.FullName ?? type.Name);
    }

    /// <summary>A logger with this name for one object.</summary>
    public static Logger CreateInstanceLogger(object owner, string name)
    {
        ArgumentNullException.ThrowIfNull(owner);
        return new Logger(name);
    }

    public void TracePerformance(Exception? exception, string message) => this.Write("PERFORMANCE", exception, message);

    public void TraceDebug(Exception? exception, string message) => this.Write("DEBUG", exception, message);

    public void TraceInformation(Exception? exception, string message) => this.Write("INFO", exception, message);

    public void TraceWarning(Exception? exception, string message) => this.Write("WARNING", exception, message);

    public void TraceError(Exception? exception, string message) => this.Write("ERROR", exception, message);

    public void TraceFatal(Exception? exception, string message) => this.Write("FATAL", exception, message);

    public void TraceFatal(Exception exception)
    {
        ArgumentNullException.ThrowIfNull(exception);
        this.Write("FATAL", exception, exception.Message);
    }

    public void Dispose() => this.disposed = true;

    private void Write(string level, Exception? exception, string message)
    {
        if (this.disposed)
        {
            return;
        }

        var line = $"{DateTime.UtcNow:yyyy-MM-dd HH:mm:ss.fff} {level} {this.name}: {message}";
        Console.Error.WriteLine(exception is null ? line : line + Environment.NewLine + exception);
    }
}
