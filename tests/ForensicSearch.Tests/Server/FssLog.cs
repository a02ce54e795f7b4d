using System.Collections.Concurrent;
using Microsoft.Extensions.Logging;

namespace ForensicSearch.Tests.Server;

/// <summary>
/// The log of the forensic search server stand-in, read by the tests. While <see cref="Released"/> is reset, a search
/// waits when it has read its frames, before its last status and Search.Finished (at most 15 s).
/// </summary>
internal sealed class FssLog : ILogger
{
    private static readonly TimeSpan Patience = TimeSpan.FromSeconds(15);
    private readonly ConcurrentQueue<string> lines = new();

    public ManualResetEventSlim Released { get; } = new(true);

    public bool WaitFor(string text) => SpinWait.SpinUntil(() => this.lines.Any(l => l.Contains(text)), Patience);

    public IDisposable? BeginScope<TState>(TState state) where TState : notnull => null;

    public bool IsEnabled(LogLevel logLevel) => true;

    public void Log<TState>(LogLevel logLevel, EventId eventId, TState state, Exception? exception, Func<TState, Exception?, string> formatter)
    {
        var line = formatter(state, exception);
        this.lines.Enqueue(line);
        if (line.EndsWith(" frames read", StringComparison.Ordinal))
        {
            this.Released.Wait(Patience);
        }
    }
}
