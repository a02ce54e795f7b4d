using Microsoft.Extensions.Logging;
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;
using Newtonsoft.Json.Serialization;
using StreamJsonRpc;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Diagnostics;
using System.Globalization;
using System.Net.Sockets;
using System.Net.WebSockets;
using System.Reflection;
using System.Security.Cryptography.X509Certificates;
using System.Threading;
using System.Threading.Tasks;
using static Ixdalin.Dralevo.JsonRpc.ConnectionStateEventArgs;

namespace Ixdalin.Dralevo.JsonRpc
{
    /// <summary>
    /// Defines a name for serialization.
    /// </summary>
    [AttributeUsage(AttributeTargets.Class | AttributeTargets.Delegate | AttributeTargets.Enum | AttributeTargets.Interface)]
    public sealed class JsonRpcNameAttribute : Attribute
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="JsonRpcNameAttribute" /> class.
        /// </summary>
        /// <param name="name">The name of the element.</param>
        public JsonRpcNameAttribute(string name)
        {
            Name = name;
        }

        /// <summary>
        /// Gets the name of the element.
        /// </summary>
        public string Name { get; }
    }

    /// <summary>
    /// This is a Json-Rpc client with StreamJsonRpc and Websocket
    /// </summary>
    public abstract class JsonRpcClient : IDisposable
    {
        private StreamJsonRpc.JsonRpc m_jsonRpc;
        private readonly ClientWebSocket m_webSocket = new ClientWebSocket();
        private readonly JsonMessageFormatter m_formatter = new JsonMessageFormatter();
        private readonly List<Task> m_openTasks = new List<Task>();
        private readonly TraceSource m_tracer;
        private readonly ILogger m_logger;
        private readonly Uri m_uri;
        private bool m_disposedValue;

        private readonly CancellationTokenSource m_ctsWebsocketCalls = new CancellationTokenSource();
        private readonly CancellationTokenSource m_ctsRequests = new CancellationTokenSource();
        private Task m_serverStopped;

        /// <summary>
        /// The event that is called if the state of the connection changes.
        /// </summary>
        public event EventHandler<ConnectionStateEventArgs> ConnectionStateEvent;

        /// <summary>
        /// Represents the state of the connection.
        /// </summary>
        public ClientConnectionState ConnectionState { get; set; } = ClientConnectionState.Closed;

        /// <summary>
        /// Override this to return an object whose methods are RPC methods (including their JsonRpcMethodAttributes and RPC-parameter types with JsonRpcNameAttribute; alternatively, override RpcMethod, too).
        /// </summary>
        protected abstract object LocalRpcMethodInterface { get; }

        /// <summary>
        /// If it's not possible to use an interface for LocalRpcMethodInterface, overriding this property can be used instead to define the local RPC methods
        /// </summary>
        protected abstract Collection<LocalRpcMethod> LocalRpcMethods { get; }

        /// <summary>
        /// Describes a local RPC method.
        /// </summary>
        /// <param name="Name">The name of the RPC method (used to invoke it via the websocket connection)</param>
        /// <param name="Method">The method that need to be invoked</param>
        protected record LocalRpcMethod(string Name, Delegate Method);

        /// <summary>
        /// Represents the Json-Rpc communication client.
        /// </summary>
        /// <param name="uri">Address of the Json-Rpc host.</param>
        /// <param name="tlsConfigurationData">Cerficates for the secure communiation with the Json-Rpc host. Not set if null.</param>
        /// <param name="logger">Trace logger.</param>
        protected JsonRpcClient(Uri uri, TlsConfigurationData tlsConfigurationData = null, ILogger<JsonRpcClient> logger = null)
        {
            m_uri = uri;
            m_logger = logger;
            m_tracer = new TraceSource(GetType().FullName);
            if (m_logger is not null)
            {
                // Trace output from StreamJsonRpc is forwarded only when a logger is supplied, and
                // then at every level.
                m_tracer.Listeners.Add(new NetLoggerTraceListener(m_logger));
                m_tracer.Switch.Level = SourceLevels.All;
            }

            // A null configuration or a null certificate collection means no client certificates
            // are sent.
            if ((null != tlsConfigurationData) && (null != tlsConfigurationData.LocalCertificates))
            {
                foreach (X509Certificate2 cert in tlsConfigurationData.LocalCertificates)
                {
                    m_webSocket.Options.ClientCertificates.Add(cert);
                }
            }

            // Setup formater for converters
            m_formatter.JsonSerializer.NullValueHandling = NullValueHandling.Ignore;
            // DateTime values are converted to UTC and written with exactly three
            // fractional-second digits and a trailing Z.
            m_formatter.JsonSerializer.DateTimeZoneHandling = DateTimeZoneHandling.Utc;
            // NamingStrategy null keeps enum names exactly as declared, while the contract
            // resolver below camel-cases property names.
            m_formatter.JsonSerializer.Converters.Add(new StringEnumConverter { NamingStrategy = null }); // Avoid camel case for enums
            m_formatter.JsonSerializer.Converters.Add(new IsoDateTimeConverter { DateTimeFormat = "yyyy-MM-ddTHH:mm:ss.fffZ", Culture = CultureInfo.InvariantCulture, DateTimeStyles = DateTimeStyles.AdjustToUniversal });
            m_formatter.JsonSerializer.ContractResolver = new DefaultContractResolver { NamingStrategy = new CamelCaseNamingStrategy() };
        }

        #region Lifecycle

        /// <summary>
        /// Creates the websocket and connects to the server.
        /// </summary>
        /// <returns>Task for waiting.</returns>
        public async Task ConnectAsync()
        {
            OnConnectionStateChanged(ClientConnectionState.Connecting);
            m_logger?.ConnectingTo(m_uri);
            // Resumes on the captured context, so the Open notice and the handler setup run on the
            // caller's context.
            await m_webSocket.ConnectAsync(m_uri, m_ctsWebsocketCalls.Token).ConfigureAwait(true);

            // Handlers from LocalRpcMethodInterface and LocalRpcMethods must be registered before
            // StartListening. StreamJsonRpc rejects adding local methods once listening has
            // started.
            m_jsonRpc = new StreamJsonRpc.JsonRpc(new WebSocketMessageHandler(m_webSocket, m_formatter, 4096), LocalRpcMethodInterface)
            {
                TraceSource = m_tracer
            };

            // Add all the local methods defined by sub-classes
            foreach (var rpcMethod in LocalRpcMethods)
            {
                m_jsonRpc.AddLocalRpcMethod(rpcMethod.Name, rpcMethod.Method);
            }

            m_jsonRpc.StartListening();

            // Raises Closed whenever the RPC connection ends, also when the server closes it. It
            // is tied to m_ctsRequests, so it does not run if a local disconnect cancelled that
            // first.
            m_serverStopped = m_jsonRpc.Completion.ContinueWith((Task t) =>
            {
                OnConnectionStateChanged(ClientConnectionState.Closed);
            }, m_ctsRequests.Token, TaskContinuationOptions.DenyChildAttach, TaskScheduler.Default);

            OnConnectionStateChanged(ClientConnectionState.Open);
        }

        /// <summary>
        /// Invokes a client to disconnect from the host.
        /// </summary>
        /// <returns></returns>
        public async Task DisconnectAsync()
        {
            if ((WebSocketState.Aborted == m_webSocket.State) || (WebSocketState.Closed == m_webSocket.State))
            {
                OnConnectionStateChanged(ClientConnectionState.Closed);
                return;
            }

            OnConnectionStateChanged(ClientConnectionState.Closing);

            m_logger?.DisconnectingFrom(m_uri);

            // Cancelling first makes pending InvokeMethodByRequestAsync calls end through their
            // catch, which aborts the socket, and it cancels the Completion continuation if that
            // has not started yet.
            m_ctsRequests.Cancel();

            // A connect still in progress is ended by cancelling its token. ConnectAsync then
            // throws from its await.
            if (WebSocketState.Connecting == m_webSocket.State)
            {
                m_ctsWebsocketCalls.Cancel();
                OnConnectionStateChanged(ClientConnectionState.Closed);
                return;
            }

            Task[] openTasks;
            lock (m_openTasks)
            {
                // The list is copied under the lock because calls keep adding and removing entries
                // while this method waits.
                openTasks = m_openTasks.ToArray();
            }

            Task openTasksFinished = Task.WhenAll(openTasks);

            // Waits at most 2000 ms for the calls in flight at the snapshot. On timeout the socket
            // is aborted, so the Open branch below is skipped and its Closed notice is not raised
            // there.
            if (openTasksFinished != await Task.WhenAny(openTasksFinished, Task.Delay(2000)).ConfigureAwait(false))
            {
                // We still have open tasks; terminate everything (sadly, not all pending tasks will terminate gracefully)
                AbortConnection();
            }

            if (WebSocketState.Open == m_webSocket.State)
            {
                try
                {
                    // The close handshake gets 2000 ms. Without this limit a peer that never
                    // answers would block here indefinitely.
                    using var disconnectCancelTokenSource = new CancellationTokenSource(millisecondsDelay: 2000); // cannot recover from lack of Close confirmation from peer
                    // CloseOutputAsync only sends our close frame and does not wait for the peer's
                    // close frame.
                    await m_webSocket.CloseOutputAsync(WebSocketCloseStatus.NormalClosure, "Disconnecting Websocket on client side.", disconnectCancelTokenSource.Token).ConfigureAwait(false);
                }
                catch (Exception ex) when (ex is ObjectDisposedException || ex is WebSocketException || ex is SocketException || ex is OperationCanceledException)
                {
                    // We cannot recover cleanly, e.g. be notified that the close procedure is complete
                    // So let's make sure the connection is aborted
                    m_tracer.TraceEvent(TraceEventType.Error, 18, ex.Message);
                }
                finally
                {
                    // Connection has to be closed/aborted here.
                    // Every disconnect MUST at least abort the connection.
                    if (WebSocketState.Closed != m_webSocket.State &&
                        WebSocketState.Aborted != m_webSocket.State)
                    {
                        // Whatever happened above, the socket ends in Closed or Aborted after
                        // this.
                        m_webSocket.Abort();
                    }
                }


                OnConnectionStateChanged(ClientConnectionState.Closed);
            }

            // The RPC object is disposed only after the socket is closed or aborted.
            m_jsonRpc?.Dispose();
            m_jsonRpc = null;
        }

        /// <summary>
        /// Forcefully aborts the Websocket connection if any, and sets the client in the "Closed" state in any case.
        /// </summary>
        /// <remarks>
        /// Similar to <see cref="DisconnectAsync"/>, without starting the asynchronous call to disconnect the websocket, instead terminating the TCP connection immediately
        /// </remarks>
        public void AbortConnection()
        {
            // The RPC object is left for DisconnectAsync or Dispose to release.
            OnConnectionStateChanged(ClientConnectionState.Closing);

            m_ctsRequests.Cancel();

            m_webSocket.Abort();

            OnConnectionStateChanged(ClientConnectionState.Closed);
        }

        #endregion

        #region Calls methods

        /// <summary>
        /// Calls the JSON-RPC method deducted from the type of the request with the request parameter.
        /// </summary>
        /// <typeparam name="TRequest">Type of the Json-Rpc client request</typeparam>
        /// <typeparam name="TResponse">Type of the Json-Rpc client response</typeparam>
        /// <param name="value">Request content</param>
        /// <remarks>
        /// JSON-RPC Method naming: The JSON-RPC command name is normally supposed to be the call parameter class name with first letter in lowercase.
        /// If exception found, the request type needs to be added with the <see cref="JsonRpcNameAttribute"/> for the deserialization.
        /// </remarks>
        /// <returns>Task result of Json-RPC host.</returns>
        /// <exception cref="InvalidOperationException">Invalid Json-Rpc client connection.</exception>
        public async Task<TResponse> InvokeMethodByRequestAsync<TRequest, TResponse>(TRequest value)
        {
            // Calls are accepted only in the Open state with a live RPC object; otherwise
            // InvalidOperationException is thrown.
            if (ConnectionState != ClientConnectionState.Open || m_jsonRpc is null)
            {
                throw new InvalidOperationException();
            }

            // m_ctsRequests is cancelled by every disconnect or abort and never recreated, so once
            // that happens every later call on this instance throws OperationCanceledException
            // here.
            m_ctsRequests.Token.ThrowIfCancellationRequested();

            TaskCompletionSource<bool> tcs = new TaskCompletionSource<bool>();
            try
            {
                JsonRpcNameAttribute attribute = typeof(TRequest).GetCustomAttribute(typeof(JsonRpcNameAttribute)) as JsonRpcNameAttribute;
                string typeName = typeof(TRequest).Name;
                // Without the attribute the first letter is lowered, e.g. type GetStatusRequest
                // calls "getStatusRequest". With the attribute its Name is used as is.
                string methodName = attribute is null ? char.ToLowerInvariant(typeName[0]) + typeName.Substring(1) : attribute.Name;

                TResponse response;

                lock (m_openTasks)
                {
                    // Registering the call lets DisconnectAsync wait for it before closing the
                    // socket.
                    m_openTasks.Add(tcs.Task);
                }

                response = await m_jsonRpc.InvokeWithParameterObjectAsync<TResponse>(methodName, value, m_ctsRequests.Token).ConfigureAwait(false);
                tcs.SetResult(true);

                lock (m_openTasks)
                {
                    m_openTasks.Remove(tcs.Task);
                }

                return response;
            }
            catch (Exception)
            {
                // Any failure of the call, cancellation included, aborts the whole connection
                // before the exception is rethrown.
                tcs.SetResult(false);
                AbortConnection();
                throw;
            }
        }
        #endregion

        /// <summary>
        /// The event fires on every call, even if the state is unchanged, so subscribers can see
        /// Closed more than once.
        /// </summary>
        private void OnConnectionStateChanged(ClientConnectionState state)
        {
            // The state is stored before raising the event, so handlers reading ConnectionState
            // see the new value.
            ConnectionState = state;
            ConnectionStateEvent?.Invoke(this, new ConnectionStateEventArgs() { State = state });
        }

        #region Dispose

        /// <summary>
        /// Implements IDisposable and can be overriden for disposal
        /// </summary>
        /// <param name="disposing">True if managed resources should be disposed. Is always false for finalizer.</param>
        protected virtual void Dispose(bool disposing)
        {
            // Repeated Dispose calls do nothing after the first.
            if (!m_disposedValue)
            {
                if (disposing)
                {
                    // Always invoke Dispose() of CancellationTokenSource - they release unmanaged Event Objects
                    // see https://github.com/dotnet/runtime/issues/25330
                    m_ctsRequests.Dispose();
                    m_ctsWebsocketCalls.Dispose();

                    m_jsonRpc?.Dispose();
                    m_jsonRpc = null;

                    m_formatter.Dispose();
                    m_webSocket.Dispose();
                }

                m_disposedValue = true;
            }
        }

        /// <summary>
        /// Releases resources owned by this object (indirectly through <see cref="Dispose(bool)"/>)
        /// </summary>
        public void Dispose()
        {
            Dispose(disposing: true);
            GC.SuppressFinalize(this);
        }
        #endregion
    }
}
