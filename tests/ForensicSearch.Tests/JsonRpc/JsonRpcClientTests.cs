/*
 * Tests JsonRpcClient through its FssJsonRpcClient subclass against a loopback peer on a real
 * WebSocket. Each test builds a Peer, which accepts one connection and serves its own attributed
 * methods. It then connects a client and checks what the peer recorded or which state events
 * fired.
 */
using System.Net;
using ForensicSearch.Tests.Server;
using Ixdalin.Dralevo.FssClient;
using Ixdalin.Dralevo.JsonRpc;
using StreamJsonRpc;

namespace ForensicSearch.Tests.JsonRpc;

public class JsonRpcClientTests
{
    /// <summary>
    /// It carries no JsonRpcName attribute, so the client sends it under its type name, Ping.
    /// </summary>
    public record Ping(int Value);

    /// <summary>A loopback WebSocket peer that records the method names it is called under.</summary>
    private sealed class Peer : IAsyncDisposable
    {
        private readonly HttpListener listener = new();
        public List<string> Calls { get; } = [];
        public DateTime? StartTime { get; private set; }
        public Uri Uri { get; }
        public Task Served { get; }

        public Peer()
        {
            var port = LoadedRole.FreePort();
            listener.Prefixes.Add($"http://127.0.0.1:{port}/fss/");
            listener.Start();
            Uri = new Uri($"ws://127.0.0.1:{port}/fss/");
            Served = ServeAsync();
        }

        private async Task ServeAsync()
        {
            var context = await listener.GetContextAsync();
            var socket = (await context.AcceptWebSocketAsync(null)).WebSocket;
            // The Peer passes itself as the target, so its JsonRpcMethod-attributed methods are
            // what the client reaches.
            using var rpc = new StreamJsonRpc.JsonRpc(new WebSocketMessageHandler(socket), this);
            rpc.StartListening();
            // The empty continuation turns a faulted or cancelled completion into a normal finish,
            // so Served never faults when the connection ends.
            await rpc.Completion.ContinueWith(_ => { });
        }

        [JsonRpcMethod("Search.Create", UseSingleObjectParameterDeserialization = true)]
        public object Create(Newtonsoft.Json.Linq.JObject request)
        {
            Calls.Add("Search.Create");
            // The client camelCases property names, so the start time arrives as startTime; it is
            // put in UTC for comparison.
            StartTime = request["startTime"]!.ToObject<DateTime>().ToUniversalTime();
            return new { transactionID = 42 };
        }

        [JsonRpcMethod("Ping", UseSingleObjectParameterDeserialization = true)]
        public int Ping(object request) { Calls.Add("Ping"); return 7; }

        public async ValueTask DisposeAsync()
        {
            // The two-second bound keeps a test whose connection never ends from hanging on
            // disposal.
            await Task.WhenAny(Served, Task.Delay(2000));
            listener.Close();
        }
    }

    [Fact]
    public async Task RequestIsSentUnderItsAttributeNameElseItsTypeName()
    {
        await using var peer = new Peer();
        using var client = new FssJsonRpcClient(peer.Uri);
        await client.ConnectAsync();

        // A local time goes out as the same instant in UTC.
        var start = new DateTime(2025, 6, 2, 12, 0, 0, DateTimeKind.Local);
        var created = await client.CreateSearchAsync(new SearchCreateRequest(new Uri("rtsp://localhost/"), start, DateTime.UtcNow, EnumSearchType.Config));
        var pong = await client.InvokeMethodByRequestAsync<Ping, int>(new Ping(1));

        Assert.Equal(["Search.Create", "Ping"], peer.Calls);
        Assert.Equal(42UL, created!.TransactionID);
        Assert.Equal(start.ToUniversalTime(), peer.StartTime);
        Assert.Equal(7, pong);
        await client.DisconnectAsync();
    }

    [Fact]
    public async Task ConnectAndDisconnectGoThroughTheStatesInOrder()
    {
        await using var peer = new Peer();
        using var client = new FssJsonRpcClient(peer.Uri);
        var states = new List<ConnectionStateEventArgs.ClientConnectionState>();
        // Events can be raised from a thread-pool continuation, so the list is locked.
        client.ConnectionStateEvent += (_, e) => { lock (states) { states.Add(e.State); } };

        await client.ConnectAsync();
        Assert.Equal(ConnectionStateEventArgs.ClientConnectionState.Open, client.ConnectionState);
        await client.DisconnectAsync();

        // The Closed continuation is cancelled by a local disconnect, so the client stays Closing.
        Assert.Equal(
            [ConnectionStateEventArgs.ClientConnectionState.Connecting, ConnectionStateEventArgs.ClientConnectionState.Open,
             ConnectionStateEventArgs.ClientConnectionState.Closing],
            states);
        // The state is now Closing rather than Open, so a second disconnect fails the state check.
        await Assert.ThrowsAsync<InvalidOperationException>(client.DisconnectAsync);
    }
}
