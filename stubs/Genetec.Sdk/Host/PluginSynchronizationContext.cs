// Stand-in of the host SDK (Genetec.Sdk): the synchronization context under which the host calls the plug-in. Work
// posted to it runs on the thread pool; an exception that escapes plug-in code run this way (for example from an
// async void handler) is written to the host's log instead of ending the process.
using Genetec.Sdk.Diagnostics.Logging.Core;

namespace Genetec.Sdk;

internal sealed class PluginSynchronizationContext(Logger logger) : SynchronizationContext
{
    public override void Post(SendOrPostCallback d, object? state) =>
        ThreadPool.QueueUserWorkItem(_ => this.Run(d, state));

    public override void Send(SendOrPostCallback d, object? state) => this.Invoke(() => d(state));

    public override SynchronizationContext CreateCopy() => this;

    /// <summary>Runs the callback here with this context; an exception is logged.</summary>
    internal void Run(SendOrPostCallback d, object? state)
    {
        try
        {
            this.Invoke(() => d(state));
        }
        catch (Exception ex)
        {
            logger.TraceError(ex, "Unhandled exception in plug-in code");
        }
    }

    /// <summary>Runs the action here with this context; an exception reaches the caller.</summary>
    internal void Invoke(Action action)
    {
        var previous = Current;
        SetSynchronizationContext(this);
        try
        {
            action();
        }
        finally
        {
            SetSynchronizationContext(previous);
        }
    }
}
