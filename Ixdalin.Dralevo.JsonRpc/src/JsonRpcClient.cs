/*
 * Abstract base for a JSON-RPC client over a WebSocket, built on StreamJsonRpc with a Newtonsoft
 * formatter set up for camel-case names, string enums and UTC ISO timestamps. ConnectAsync must
 * run before any call: it opens the socket, wraps it in a JsonRpc instance that serves the
 * subclass's local methods, and moves the state to Open. InvokeMethodByRequestAsync sends a typed
 * request under a name taken from the request type, tracks it in openTasks, and aborts the whole
 * connection on any failure. DisconnectAsync and AbortConnection cancel pending requests through
 * the shared ctsRequests token and close the socket gracefully or at once, raising each state
 * change they make through ConnectionStateEvent.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Diagnostics;
using System.Globalization;
using System.Net.WebSockets;
using System.Reflection;
using System.Threading;
using System.Threading.Tasks;
using Microsoft.Extensions.Logging;
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;
using Newtonsoft.Json.Serialization;
using StreamJsonRpc;

namespace Ixdalin.Dralevo.JsonRpc;

public abstract class JsonRpcClient : IDisposable
{
    private readonly TraceSource tracer;
    private readonly ILogger? logger;
    private readonly Uri uri;
    /// <summary>
    /// Created once per client, and a ClientWebSocket can be connected only once, so a second
    /// ConnectAsync on the same instance fails.
    /// </summary>
    private readonly ClientWebSocket webSocket = new();
    private readonly JsonMessageFormatter formatter = new();
    /// <summary>
    /// Completion sources of requests in flight, guarded by locking the list itself;
    /// DisconnectAsync waits on them before returning.
    /// </summary>
    private readonly List<Task> openTasks = [];
    private readonly CancellationTokenSource ctsWebsocketCalls = new();
    /// <summary>
    /// Cancelled by DisconnectAsync and AbortConnection to stop pending invocations; it is never
    /// recreated, so once cancelled every later request throws at its token check.
    /// </summary>
    private readonly CancellationTokenSource ctsRequests = new();

    /// <summary>
    /// Setting this directly changes the value without raising ConnectionStateEvent; the class
    /// itself goes through OnConnectionStateChanged.
    /// </summary>
    public ConnectionStateEventArgs.ClientConnectionState ConnectionState { get; set; } = ConnectionStateEventArgs.ClientConnectionState.Closed;
    /// <summary>
    /// Target object whose methods JsonRpc serves to the remote side; read only in ConnectAsync.
    /// </summary>
    protected abstract object? LocalRpcMethodInterface { get; }
    /// <summary>
    /// Named delegates registered on the JsonRpc instance in ConnectAsync, so subclasses can expose
    /// callable methods under explicit names.
    /// </summary>
    protected abstract Collection<LocalRpcMethod> LocalRpcMethods { get; }

    protected JsonRpcClient(
        Uri uri,
        TlsConfigurationData? tlsConfigurationData = null,
        ILogger<JsonRpcClient>? logger = null)
    {
        this.uri = uri;

        this.logger = logger;
        // Named after the concrete subclass; only when a logger is given does it get a listener
        // forwarding to that logger, with every level enabled.
        this.tracer = new TraceSource(GetType().FullName!);
        if (this.logger != null)
        {
            this.tracer.Listeners.Add(new NetLoggerTraceListener(this.logger));
            this.tracer.Switch.Level = SourceLevels.All;
        }

        if (tlsConfigurationData?.LocalCertificates != null)
        {
            foreach (var cert in tlsConfigurationData.LocalCertificates)
            {
                this.webSocket.Options.ClientCertificates.Add(cert);
            }
        }

        // ClientWebSocket does not consult the process-wide ServicePointManager callback (set by the server role),
        // so the socket is given it here; null keeps the default validation.
        this.webSocket.Options.RemoteCertificateValidationCallback = System.Net.ServicePointManager.ServerCertificateValidationCallback;

        // Null properties are left out of the JSON, and dates are normalized to UTC.
        this.formatter.JsonSerializer.NullValueHandling = NullValueHandling.Ignore;
        this.formatter.JsonSerializer.DateTimeZoneHandling = DateTimeZoneHandling.Utc;

        // Enums are written as their member names unchanged, since the naming strategy is null.
        this.formatter.JsonSerializer.Converters.Add(
            new StringEnumConverter { NamingStrategy = null });
        // Three fractional digits with a literal Z. The converter does not see the UTC handling set
        // above, so it converts local times to UTC itself.
        this.formatter.JsonSerializer.Converters.Add(
            new IsoDateTimeConverter { DateTimeFormat = "yyyy-MM-ddTHH:mm:ss.fffZ", Culture = CultureInfo.InvariantCulture, DateTimeStyles = DateTimeStyles.AdjustToUniversal });

        // Property names are camel-cased, e.g. a RequestId property is written as requestId.
        this.formatter.JsonSerializer.ContractResolver =
            new DefaultContractResolver { NamingStrategy = new CamelCaseNamingStrategy() };
    }

    public event EventHandler<ConnectionStateEventArgs>? ConnectionStateEvent;

    /// <summary>
    /// The state is stored before the event fires, so handlers reading ConnectionState already see
    /// the new value; handlers run on the thread that changed the state.
    /// </summary>
    private void OnConnectionStateChanged(ConnectionStateEventArgs.ClientConnectionState state)
    {
        this.ConnectionState = state;
        this.ConnectionStateEvent?.Invoke(this, new ConnectionStateEventArgs { State = state });
    }

    /// <summary>
    /// Raises Connecting first and Open only after the socket connects and listening starts; if the
    /// socket connect throws, the state stays Connecting.
    /// </summary>
    public async Task ConnectAsync()
    {
        this.OnConnectionStateChanged(ConnectionStateEventArgs.ClientConnectionState.Connecting);
        this.logger?.ConnectingTo(this.uri);

        await this.webSocket.ConnectAsync(this.uri, this.ctsWebsocketCalls.Token).ConfigureAwait(true);

        // The formatter and tracer are shared with JsonRpc, so the serializer settings from the
        // constructor apply to every message.
        this.jsonRpc = new StreamJsonRpc.JsonRpc(
            new WebSocketMessageHandler(this.webSocket, this.formatter), this.LocalRpcMethodInterface)
        {
            TraceSource = this.tracer
        };

        foreach (var localRpcMethod in this.LocalRpcMethods)
        {
            this.jsonRpc.AddLocalRpcMethod(localRpcMethod.Name, localRpcMethod.Method);
        }

        // Local methods must be added before StartListening, which is why registration comes
        // first.
        this.jsonRpc.StartListening();
        // When the connection ends from either side the state becomes Closed; because the
        // continuation is tied to ctsRequests, once DisconnectAsync or AbortConnection cancels
        // that token it is cancelled instead of running.
        this.serverStopped = this.jsonRpc.Completion.ContinueWith(t =>
        {
            this.OnConnectionStateChanged(ConnectionStateEventArgs.ClientConnectionState.Closed);
        }, this.ctsRequests.Token, TaskContinuationOptions.DenyChildAttach, TaskScheduler.Default);

        this.OnConnectionStateChanged(ConnectionStateEventArgs.ClientConnectionState.Open);
    }

    /// <summary>
    /// Allowed only from Open. Pending requests are cancelled and JsonRpc disposed before the
    /// socket is closed, and only then are tracked requests awaited.
    /// </summary>
    public async Task DisconnectAsync()
    {
        if (this.ConnectionState != ConnectionStateEventArgs.ClientConnectionState.Open)
        {
            throw new InvalidOperationException();
        }

        this.OnConnectionStateChanged(ConnectionStateEventArgs.ClientConnectionState.Closing);

        this.logger?.DisconnectingFrom(this.uri);

        this.ctsRequests.Cancel();

        if (this.jsonRpc != null)
        {
            this.jsonRpc.Dispose();
            this.jsonRpc = null;
        }

        if (this.serverStopped != null)
        {
            // SuppressThrowing is needed because the continuation is normally cancelled by the
            // ctsRequests.Cancel above.
            await this.serverStopped.ConfigureAwait(ConfigureAwaitOptions.SuppressThrowing);
        }

        // The socket may no longer be Open here, e.g. after the server closed it, so a close is
        // sent only while it still is.
        if (this.webSocket.State == WebSocketState.Open)
        {
            await this.webSocket.CloseAsync(WebSocketCloseStatus.NormalClosure, null, this.ctsWebsocketCalls.Token).ConfigureAwait(
                true);
        }

        // Tracked tasks are completion sources that end with true or false, never with an error,
        // so this wait does not throw because of a failed request.
        if (this.openTasks.Count > 0)
        {
            await Task.WhenAll(this.openTasks).ConfigureAwait(false);
        }
    }

    /// <summary>
    /// Immediate teardown, callable in any state and also used after a failed request: raises
    /// Closing then Closed back to back without awaiting anything.
    /// </summary>
    public void AbortConnection()
    {
        this.OnConnectionStateChanged(ConnectionStateEventArgs.ClientConnectionState.Closing);

        this.ctsRequests.Cancel();
        this.webSocket.Abort();

        this.OnConnectionStateChanged(ConnectionStateEventArgs.ClientConnectionState.Closed);
    }

    /// <summary>
    /// Sends value as a named-parameter object and returns the deserialized result. Throws
    /// InvalidOperationException unless Open, and OperationCanceledException once the client was
    /// disconnected or aborted.
    /// </summary>
    public async Task<TResponse?> InvokeMethodByRequestAsync<TRequest, TResponse>(TRequest value)
    {
        if (this.ConnectionState != ConnectionStateEventArgs.ClientConnectionState.Open || this.jsonRpc == null)
        {
            throw new InvalidOperationException();
        }

        this.ctsRequests.Token.ThrowIfCancellationRequested();
        // This completion source stands for the call in openTasks, since the invocation task
        // itself is not stored.
        var tcs = new TaskCompletionSource<bool>();

        try
        {
            var attribute = (JsonRpcNameAttribute?)Attribute.GetCustomAttribute(typeof(TRequest), typeof(JsonRpcNameAttribute));
            // E.g. a request class Foo without the attribute is sent as method Foo; with
            // JsonRpcName("bar") it is sent as bar.
            var methodName = attribute == null ? typeof(TRequest).Name : attribute.Name;

            TResponse? response;

            lock (this.openTasks)
            {
                this.openTasks.Add(tcs.Task);
            }

            response = await this.jsonRpc.InvokeWithParameterObjectAsync<TResponse?>(methodName, value, this.ctsRequests.Token)
                .ConfigureAwait(false);
            tcs.SetResult(true);

            lock (this.openTasks)
            {
                this.openTasks.Remove(tcs.Task);
            }

            return response;
        }
        catch (Exception)
        {
            // Any failure, including server errors and cancellation, tears down the whole
            // connection before the exception reaches the caller.
            tcs.SetResult(false);
            this.AbortConnection();

            throw;
        }
    }

    public void Dispose()
    {
        this.Dispose(true);
        GC.SuppressFinalize(this);
    }

    /// <summary>
    /// Guarded by disposedValue, so repeated calls do nothing; the cancellation sources are
    /// disposed before the JsonRpc instance, formatter and socket.
    /// </summary>
    protected virtual void Dispose(bool disposing)
    {
        if (!this.disposedValue)
        {
            if (disposing)
            {
                this.ctsRequests.Dispose();
                this.ctsWebsocketCalls.Dispose();

                if (this.jsonRpc != null)
                {
                    this.jsonRpc.Dispose();
                    this.jsonRpc = null;
                }

                this.formatter.Dispose();
                this.webSocket.Dispose();
            }

            this.disposedValue = true;
        }
    }

    private StreamJsonRpc.JsonRpc? jsonRpc;
    private Task? serverStopped;
    private bool disposedValue;

    /// <summary>
    /// Pairs an RPC method name with the delegate JsonRpc invokes when the remote side calls that
    /// name.
    /// </summary>
    protected record LocalRpcMethod(
        string Name,
        Delegate Method);
}
