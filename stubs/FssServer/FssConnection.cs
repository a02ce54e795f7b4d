// Stand-in of the forensic search server (FSS): the JSON-RPC session of one client connection. It serves
// Search.Create and Search.Cancel and sends the notifications Search.Status, Search.Result and Search.Finished,
// in the wire format of Ixdalin.Dralevo.JsonRpc JsonRpcClient (camelCase names, string enums, "yyyy-MM-ddTHH:mm:ss.fffZ" dates,
// single-object parameters) with the records of Ixdalin.Dralevo.FssClient.
using System.Collections.Concurrent;
using System.Globalization;
using System.Net.WebSockets;
using Ixdalin.Dralevo.FssClient;
using Microsoft.Extensions.Logging;
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;
using Newtonsoft.Json.Serialization;
using StreamJsonRpc;

namespace FssServer;

internal sealed class FssConnection
{
    private readonly WebSocket socket;
    private readonly Func<ulong> nextTransactionId;
    private readonly ILogger? logger;
    private readonly ConcurrentDictionary<ulong, CancellationTokenSource> searches = new();
    private readonly CancellationTokenSource closed = new();
    private StreamJsonRpc.JsonRpc? rpc;

    public FssConnection(WebSocket socket, Func<ulong> nextTransactionId, ILogger? logger)
    {
        this.socket = socket;
        this.nextTransactionId = nextTransactionId;
        this.logger = logger;
    }

    /// <summary>Serves the connection until the client closes it or <paramref name="stopping"/> is cancelled.</summary>
    internal async Task RunAsync(CancellationToken stopping)
    {
        var formatter = new JsonMessageFormatter();
        formatter.JsonSerializer.NullValueHandling = NullValueHandling.Ignore;
        formatter.JsonSerializer.DateTimeZoneHandling = DateTimeZoneHandling.Utc;
        formatter.JsonSerializer.Converters.Add(new StringEnumConverter { NamingStrategy = null });
        formatter.JsonSerializer.Converters.Add(
            new IsoDateTimeConverter { DateTimeFormat = "yyyy-MM-ddTHH:mm:ss.fffZ", Culture = CultureInfo.InvariantCulture });
        formatter.JsonSerializer.ContractResolver = new DefaultContractResolver { NamingStrategy = new CamelCaseNamingStrategy() };

        using (this.rpc = new StreamJsonRpc.JsonRpc(new WebSocketMessageHandler(this.socket, formatter), this))
        using (stopping.Register(this.rpc.Dispose))
        {
            this.rpc.StartListening();
            try
            {
                await this.rpc.Completion;
            }
            catch (Exception ex)
            {
                this.logger?.LogDebug(ex, "JSON-RPC connection ended");
            }
            finally
            {
                // Nobody is left to tell: running searches stop without notification.
                this.closed.Cancel();
            }
        }
    }

    [JsonRpcMethod("Search.Create", UseSingleObjectParameterDeserialization = true)]
    public SearchCreateResponse Create(SearchCreateRequest request)
    {
        var transactionId = this.nextTransactionId();
        var cancellation = CancellationTokenSource.CreateLinkedTokenSource(this.closed.Token);
        this.searches[transactionId] = cancellation;
        this.logger?.LogInformation("Search {TransactionId}: {Type} {Start:o} - {End:o}", transactionId, request.SearchType, request.StartTime, request.EndTime);
        _ = Task.Run(() => this.RunSearchAsync(transactionId, request, cancellation));
        return new SearchCreateResponse(transactionId);
    }

    /// <summary>Cancels the search; a search that has already finished (or is unknown) is left as it is.</summary>
    [JsonRpcMethod("Search.Cancel", UseSingleObjectParameterDeserialization = true)]
    public SearchCancelResponse Cancel(SearchCancelRequest request)
    {
        if (this.searches.TryGetValue(request.TransactionID, out var cancellation))
        {
            this.logger?.LogInformation("Search {TransactionId}: cancel", request.TransactionID);
            cancellation.Cancel();
        }

        return new SearchCancelResponse();
    }

    private async Task RunSearchAsync(ulong transactionId, SearchCreateRequest request, CancellationTokenSource cancellation)
    {
        ErrorObj error = new(SessionError.NoError, "No error");
        try
        {
            await new Search(transactionId, request, this.NotifyAsync, this.logger).RunAsync(cancellation.Token);
        }
        catch (OperationCanceledException) when (cancellation.IsCancellationRequested)
        {
            error = new ErrorObj(SessionError.SearchCancelled, "Search cancelled");
        }
        catch (SearchException ex)
        {
            error = new ErrorObj(ex.Code, ex.Message);
        }
        catch (Exception ex)
        {
            error = new ErrorObj(SessionError.InternalError, ex.Message);
        }
        finally
        {
            this.searches.TryRemove(transactionId, out _);
        }

        this.logger?.LogInformation("Search {TransactionId}: finished, {Code} {Message}", transactionId, error.Code, error.Message);
        if (!this.closed.IsCancellationRequested)
        {
            await this.NotifyAsync("Search.Finished", new SearchFinishedData(transactionId, error));
        }
    }

    private async Task NotifyAsync(string method, object data)
    {
        try
        {
            await this.rpc!.NotifyWithParameterObjectAsync(method, data);
        }
        catch (Exception ex) when (ex is ConnectionLostException or ObjectDisposedException)
        {
            this.logger?.LogDebug(ex, "{Method} not sent: the connection is closed", method);
        }
    }
}
