/*
 * Runs searches over JSON-RPC: requests go out through the base client, and the server's
 * Search.Result, Search.Status and Search.Finished notifications come back through
 * NotificationsWrapper into one shared SearchEvents. SearchEvents raises result and status events
 * on thread pool tasks and keeps the finish data for a waiter. A caller calls CreateSearchAsync,
 * which clears the finished flag, then awaits FinishedSearchAsync, which returns once a finish
 * exists and every pending handler task is done. If the connection closes before a finish arrives,
 * the client makes up a ConnectionLost finish so that waiters are released.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Threading;
using System.Threading.Tasks;

using Ixdalin.Dralevo.JsonRpc;

using Microsoft.Extensions.Logging;

using StreamJsonRpc;

namespace Ixdalin.Dralevo.FssClient;

public class FssJsonRpcClient : JsonRpcClient
{
    public SearchEvents NotificationReceiver { get; } = new();

    public FssJsonRpcClient(Uri uri, TlsConfigurationData tlsConfigData = null, ILogger<JsonRpcClient> logger = null)
            : base(uri, tlsConfigData, logger)
    {
        ConnectionStateEvent += (_, args)
                => {
            // The flag check stops a made-up finish from replacing one the server already sent.
            if (args.State == ConnectionStateEventArgs.ClientConnectionState.Closed && !NotificationReceiver.IsSearchFinished)
            {
                NotificationReceiver.SearchFinished(new SearchFinishedData(0, new ErrorObj(SessionError.ConnectionLost, "Connection Lost")));
            }
        };
    }

    /// <summary>
    /// A new wrapper is built on each read, but every wrapper forwards to the same
    /// NotificationReceiver.
    /// </summary>
    protected override object LocalRpcMethodInterface
            => new NotificationsWrapper(NotificationReceiver);

    protected override Collection<LocalRpcMethod> LocalRpcMethods
            => new();

    public async Task<SearchCreateResponse> CreateSearchAsync(SearchCreateRequest value)
    {
        // Must happen before the request goes out: while the flag is still true from an earlier
        // search, SearchFinished drops the new finish and a closed connection makes no
        // ConnectionLost finish.
        NotificationReceiver.IsSearchFinished = false;
        return await InvokeMethodByRequestAsync<SearchCreateRequest, SearchCreateResponse>(value).ConfigureAwait(false);
    }

    public async Task<SearchCancelResponse> CancelSearchAsync(SearchCancelRequest value)
    {
        return await InvokeMethodByRequestAsync<SearchCancelRequest, SearchCancelResponse>(value).ConfigureAwait(false);
    }

    /// <summary>
    /// The notification receiver is disposed before the base client, and only on explicit disposal.
    /// </summary>
    protected override void Dispose(bool disposing)
    {
        if (disposing)
        {
            NotificationReceiver.Dispose();
        }

        base.Dispose(disposing);
    }
}

/// <summary>
/// Maps the named JSON-RPC notifications onto SearchEvents; each takes the whole params as one
/// object and rejects a null payload with ArgumentNullException.
/// </summary>
public class NotificationsWrapper
{
    private readonly SearchEvents innerObject;

    public NotificationsWrapper(SearchEvents innerObject)
    {
        this.innerObject = innerObject;
    }

    [JsonRpcMethod("Search.Finished", UseSingleObjectParameterDeserialization = true)]
    public void SearchFinished(SearchFinishedData dto)
    {
        if (dto == null)
        {
            throw new ArgumentNullException(nameof(dto));
        }

        innerObject.SearchFinished(dto);
    }

    [JsonRpcMethod("Search.Result", UseSingleObjectParameterDeserialization = true)]
    public void SearchResult(SearchResultData dto)
    {
        if (dto == null)
        {
            throw new ArgumentNullException(nameof(dto));
        }

        innerObject.SearchResult(dto);
    }

    [JsonRpcMethod("Search.Status", UseSingleObjectParameterDeserialization = true)]
    public void SearchStatus(SearchStatusData dto)
    {
        if (dto == null)
        {
            throw new ArgumentNullException(nameof(dto));
        }

        innerObject.SearchStatus(dto);
    }
}

public sealed class SearchEvents : IDisposable
{
    /// <summary>
    /// Auto-reset handle that is set when a finish is recorded and wakes the waiting loop in
    /// FinishedSearchAsync.
    /// </summary>
    private readonly AutoResetEvent finishedEvent = new(initialState: false);

    /// <summary>
    /// Holds result and status handler tasks, so FinishedSearchAsync can wait until those events
    /// have been delivered.
    /// </summary>
    private readonly List<Task> processingTasks = new();

    private SearchFinishedData lastSearchFinishedNotification;

    /// <summary>
    /// Volatile, because the flag is set on notification or connection threads and read on others.
    /// </summary>
    private volatile bool isSearchFinished;

    public event EventHandler<SearchResultData> ResultNotifications;

    public event EventHandler<SearchStatusData> StatusNotifications;

    public event EventHandler<SearchFinishedData> FinishedNotifications;

    public bool IsSearchFinished
    {
        get { return isSearchFinished; }
        set { isSearchFinished = value; }
    }

    public void Dispose()
    {
        finishedEvent.Dispose();
        GC.SuppressFinalize(this);
    }

    /// <summary>
    /// Polls in 100 ms steps and checks cancellation after each timeout. It then waits for all
    /// handler tasks, resets the event and clears the stored finish, so the next search starts
    /// empty.
    /// </summary>
    public Task<SearchFinishedData> FinishedSearchAsync(CancellationToken cancellationToken)
            => Task.Run(()
                    => {
                while (lastSearchFinishedNotification == null &&
                       !finishedEvent.WaitOne(TimeSpan.FromMilliseconds(100)))
                {
                    cancellationToken.ThrowIfCancellationRequested();
                }

                Task.WhenAll(processingTasks).Wait();
                finishedEvent.Reset();
                var res = lastSearchFinishedNotification;

                lastSearchFinishedNotification = null;
                return res;
            }, cancellationToken);

    internal void SearchResult(SearchResultData dto)
    {
        // Handlers run on the thread pool, so they may overlap or run in a different order from
        // arrival.
        processingTasks.Add(Task.Run(() => ResultNotifications?.Invoke(this, dto)));
        RemoveCompletedTasks();
    }

    internal void SearchStatus(SearchStatusData dto)
    {
        processingTasks.Add(Task.Run(() => StatusNotifications?.Invoke(this, dto)));
        RemoveCompletedTasks();
    }

    internal void SearchFinished(SearchFinishedData dto)
    {
        // Only the first finish per search counts, for example a server finish that arrives after
        // a made-up ConnectionLost.
        if (IsSearchFinished)
        {
            return;
        }

        // The data is stored before the event is set, so the waiter finds it when it wakes.
        lastSearchFinishedNotification = dto;
        IsSearchFinished = true;
        finishedEvent.Set();

        // Unlike result and status, finish handlers run on the calling thread.
        FinishedNotifications?.Invoke(this, dto);
    }

    private void RemoveCompletedTasks()
    {
        processingTasks.RemoveAll(t => t.IsCompleted);
    }
}
