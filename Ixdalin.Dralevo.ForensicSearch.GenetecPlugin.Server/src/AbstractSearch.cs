/*
 * Holds the connection client, cancellation token and server transaction id shared by the concrete
 * searches. The constructor checks the port, subclasses call ConnectAsync before creating a search
 * and store the returned id in m_transactionId, and StopAsync uses that id to cancel the search on
 * the server. Dispose releases the client.
 */
using System;
using System.Threading;
using System.Threading.Tasks;
using Ixdalin.Dralevo.ForensicSearch.Common.Models;
using Ixdalin.Dralevo.ForensicSearch.GenetecPlugin.Server.Exceptions;
using Ixdalin.Dralevo.ForensicSearch.Infrastructure.ForensicSearch.Interfaces;
using Ixdalin.Dralevo.ForensicSearch.Infrastructure.ForensicSearch.Tools;
using Ixdalin.Dralevo.FssClient;
using Ixdalin.Dralevo.JsonRpc;

namespace Ixdalin.Dralevo.ForensicSearch.GenetecPlugin.Server;

internal abstract class AbstractSearch<T> : ISearch<T>
{
    protected readonly FssJsonRpcClient m_fssClient;
    protected readonly CancellationToken m_cancellationToken;
    /// <summary>
    /// Stays 0 until a subclass records the id from a create response, and StopAsync treats 0 as
    /// nothing to cancel.
    /// </summary>
    protected ulong m_transactionId;

    public AbstractSearch(Uri jsonRpcUri, FssJsonRpcClient fssClient, CancellationToken cancellationToken)
    {
        // Runs before any field is set, so anything it throws escapes the constructor.
        FssValidation.ValidateFssOnPortOrThrow(jsonRpcUri.Port);

        m_fssClient = fssClient;
        m_cancellationToken = cancellationToken;
    }

    public abstract event Action<T> ResultReceived;
    public abstract event Action<double> ProgressReceived;
    public void Dispose() => m_fssClient.Dispose();

    public abstract Task StartAsync(
        Uri recordingUrl,
        DateTime startTimeUtc,
        DateTime endTimeUtc,
        Camera camera,
        string? RuleEngineScript = null);

    public async Task StopAsync()
    {
        if (m_transactionId == 0)
        {
            return;
        }

        if (m_fssClient.ConnectionState != ConnectionStateEventArgs.ClientConnectionState.Open)
        {
            return;
        }

        SearchCancelRequest request = new(m_transactionId);
        if (await m_fssClient.CancelSearchAsync(request) is null)
        {
            throw new InvalidOperationException("Received null response from FSS");
        }
    }

    /// <summary>
    /// Connects only when the client is not already open. A WebSocketException becomes a
    /// ConnectionException, which FssSearchHandler reports as FSS not reachable.
    /// </summary>
    protected async Task ConnectAsync()
    {
        if (m_fssClient.ConnectionState != ConnectionStateEventArgs.ClientConnectionState.Open)
        {
            try
            {
                await m_fssClient.ConnectAsync()
                    .ConfigureAwait(true);
            }
            catch (System.Net.WebSockets.WebSocketException x)
            {
                throw new ConnectionException("FSS is not reachable!", x);
            }
        }
    }
}
