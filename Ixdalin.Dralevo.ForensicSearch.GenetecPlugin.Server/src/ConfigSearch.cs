/*
 * Runs one config search against FSS over its own JSON-RPC client and turns its notifications into
 * events. StartAsync connects, creates a Config search, keeps the transaction id and then waits
 * for the finished notification. Result and status notifications that arrive meanwhile are raised
 * as ResultReceived and ProgressReceived. An error code in the finished data becomes an
 * FssException naming the camera, and cancellation cancels the server-side search before
 * rethrowing.
 */
using System;
using System.Threading.Tasks;
using Ixdalin.Dralevo.ForensicSearch.Common.Models;
using Ixdalin.Dralevo.ForensicSearch.GenetecPlugin.Server.Exceptions;
using Ixdalin.Dralevo.ForensicSearch.GenetecPlugin.Server.Extensions;
using Ixdalin.Dralevo.FssClient;

namespace Ixdalin.Dralevo.ForensicSearch.GenetecPlugin.Server;

internal partial class ConfigSearch : AbstractSearch<ConfigResult>
{
    public override event Action<ConfigResult>? ResultReceived;
    public override event Action<double>? ProgressReceived;

    public ConfigSearch(Uri jsonRpcUri, CancellationToken cancellationToken)
        : base(jsonRpcUri, new FssJsonRpcClient(jsonRpcUri), cancellationToken)
    {
        // Handlers are wired once per instance, so repeated StartAsync calls on the same object
        // share these subscriptions.
        m_fssClient.NotificationReceiver.ResultNotifications += ResultReceived_OnSearchResultReceived;
        m_fssClient.NotificationReceiver.StatusNotifications += Progress_OnProgressReceived;
    }

    public override async Task StartAsync(
        Uri recordingUrl,
        DateTime startTimeUtc,
        DateTime endTimeUtc,
        Camera camera,
        string? RuleEngineScript = null)
    {
        await ConnectAsync().ConfigureAwait(false);

        SearchCreateRequest request = new(recordingUrl, startTimeUtc, endTimeUtc, EnumSearchType.Config);
        SearchCreateResponse? response = await m_fssClient.CreateSearchAsync(request);
        if (response is null)
        {
            throw new InvalidOperationException("Received null response from FSS");
        }

        // Must be stored before the wait so that StopAsync can cancel this search if the wait is
        // cancelled.
        m_transactionId = response.TransactionID;
        try
        {
            SearchFinishedData? result = await m_fssClient.NotificationReceiver.FinishedSearchAsync(m_cancellationToken);
            if (result is null)
            {
                throw new InvalidOperationException("Received null response from FSS");
            }

            if (result.Error is not null && result.Error.Code != SessionError.NoError)
            {
                throw new FssException(camera, result.Error.Code, result.Error.Message ?? string.Empty);
            }
        }
        catch (OperationCanceledException)
        {
            await StopAsync();
            throw;
        }
    }

    private void ResultReceived_OnSearchResultReceived(object? sender, SearchResultData data)
    {
        // Only notifications carrying exactly one result are forwarded, and empty or multi-result
        // batches are dropped. A single result without a config throws instead.
        if (data.Results is null || data.Results.Count != 1)
        {
            return;
        }

        ConfigResult config = data.Results[0].ConfigResult ?? throw new InvalidOperationException("No config in received result");
        ResultReceived?.Invoke(config);
    }

    private void Progress_OnProgressReceived(object? sender, SearchStatusData data)
    {
        ProgressReceived?.Invoke(data.Progress);
    }
}
