/*
 * Adapts System.Diagnostics tracing to an ILogger, so the TraceSource output of StreamJsonRpc ends
 * up in the application's logging. Each TraceData and TraceEvent overload turns its input into one
 * message string and hands it to the message overload, which picks the log level from the event
 * type; Write and WriteLine log at Information.
 */
using System;
using System.Diagnostics;
using System.Globalization;
using Microsoft.Extensions.Logging;

namespace Ixdalin.Dralevo.JsonRpc;

internal sealed class NetLoggerTraceListener : TraceListener
{
    private readonly ILogger logger;

    public NetLoggerTraceListener(ILogger logger)
    {
        this.logger = logger ?? throw new ArgumentNullException(nameof(logger));
    }

    public override void TraceData(TraceEventCache? eventCache, string source, TraceEventType eventType, int id, object? data)
    {
        this.TraceEvent(eventCache, source, eventType, id, data?.ToString());
    }

    public override void TraceData(
        TraceEventCache? eventCache,
        string source,
        TraceEventType eventType,
        int id,
        params object?[]? data)
    {
        // Items are joined with a comma and space, e.g. data {1, "a"} logs as "1, a"; a null array
        // gives a null message.
        this.TraceEvent(eventCache, source, eventType, id, data == null ? null : string.Join(", ", data));
    }

    public override void TraceEvent(
        TraceEventCache? eventCache,
        string source,
        TraceEventType eventType,
        int id,
        string? format,
        params object?[]? args)
    {
        // Without args the format text is logged as is, so braces in it are never parsed; with
        // args it is formatted in the current culture.
        this.TraceEvent(
            eventCache, source, eventType, id,
            args == null ? format : string.Format(CultureInfo.CurrentCulture, format!, args));
    }

    public override void TraceEvent(TraceEventCache? eventCache, string source, TraceEventType eventType, int id)
    {
        this.TraceEvent(eventCache, source, eventType, id, null);
    }

    public override void TraceEvent(TraceEventCache? eventCache, string source, TraceEventType eventType, int id, string? message)
    {
        switch (eventType)
        {
            case TraceEventType.Critical:
                this.logger.LogCritical(id, message);
                break;
            case TraceEventType.Error:
                this.logger.LogError(id, message);
                break;
            case TraceEventType.Warning:
                this.logger.LogWarning(id, message);
                break;
            case TraceEventType.Information:
                this.logger.LogInformation(id, message);
                break;
            case TraceEventType.Verbose:
                // Verbose maps to Trace, the lowest ILogger level.
                this.logger.LogTrace(id, message);
                break;
            // Activity events have no matching log level, so they are logged at Information with
            // the event type prefixed, e.g. "Start: opening".
            case TraceEventType.Start:
            case TraceEventType.Stop:
            case TraceEventType.Suspend:
            case TraceEventType.Resume:
            case TraceEventType.Transfer:
                this.logger.LogInformation(id, $"{eventType}: {message}");
                break;
        }
    }

    public override void Write(string? message)
    {
        this.logger.LogInformation(message);
    }

    public override void WriteLine(string? message)
    {
        this.logger.LogInformation(message);
    }
}
