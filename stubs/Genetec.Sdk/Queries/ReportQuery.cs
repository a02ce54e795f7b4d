// Stand-in of the host SDK (Genetec.Sdk): the base of the report queries, run with BeginQuery / EndQuery.
namespace Genetec.Sdk.Queries;

public abstract class ReportQuery
{
    private protected ReportQuery(Engine engine)
    {
        this.Engine = engine;
    }

    /// <summary>Identifies this query; a new one for each query object.</summary>
    public Guid QueryId { get; } = Guid.NewGuid();

    /// <summary>Milliseconds EndQuery waits before it throws TimeoutException; 0 or less waits without limit.</summary>
    public int QueryTimeout { get; set; }

    private protected Engine Engine { get; }

    /// <summary>
    /// Starts the query. The result is a <see cref="ReportQueryAsyncResult"/>, which carries the query's message id;
    /// <paramref name="callback"/> runs when the query has completed.
    /// </summary>
    public IAsyncResult BeginQuery(AsyncCallback? callback, object? state)
    {
        var (messageId, completion) = this.Start();
        return new ReportQueryAsyncResult(messageId, completion, callback, state);
    }

    /// <summary>
    /// Waits for the query started with <paramref name="asyncResult"/> and returns what came back. Throws
    /// OperationCanceledException when the query was cancelled, and the query's exception when it failed to run.
    /// </summary>
    public QueryCompletedEventArgs EndQuery(IAsyncResult asyncResult)
    {
        if (asyncResult is not ReportQueryAsyncResult result)
        {
            throw new ArgumentException("Not the result of BeginQuery", nameof(asyncResult));
        }

        if (this.QueryTimeout > 0 && !result.AsyncWaitHandle.WaitOne(this.QueryTimeout))
        {
            throw new TimeoutException($"Query {result.MessageId} did not complete within {this.QueryTimeout} ms");
        }

        return result.Completion.GetAwaiter().GetResult();
    }

    private protected abstract (int MessageId, Task<QueryCompletedEventArgs> Completion) Start();
}

/// <summary>The IAsyncResult of BeginQuery, with the message id of the query.</summary>
public sealed class ReportQueryAsyncResult : IAsyncResult
{
    internal ReportQueryAsyncResult(int messageId, Task<QueryCompletedEventArgs> completion, AsyncCallback? callback, object? state)
    {
        this.MessageId = messageId;
        this.Completion = completion;
        this.AsyncState = state;
        if (callback is not null)
        {
            completion.ContinueWith(_ => callback(this), CancellationToken.None, TaskContinuationOptions.None, TaskScheduler.Default);
        }
    }

    /// <summary>The message id the plug-in sees for this query (ReportQueryReceivedEventArgs.MessageId).</summary>
    public int MessageId { get; }

    public object? AsyncState { get; }

    public WaitHandle AsyncWaitHandle => ((IAsyncResult)this.Completion).AsyncWaitHandle;

    public bool CompletedSynchronously => false;

    public bool IsCompleted => this.Completion.IsCompleted;

    internal Task<QueryCompletedEventArgs> Completion { get; }
}
