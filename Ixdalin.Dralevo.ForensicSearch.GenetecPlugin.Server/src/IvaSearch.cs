/*
 * Runs one IVA forensic search against the FSS JSON-RPC service and forwards its notifications as
 * events. The constructor creates the client and subscribes to its result and status
 * notifications. StartAsync connects and creates the search with a rule engine script, then waits
 * for the finished notification; results and progress arrive through the handlers in between.
 * However StartAsync ends, the connection is closed on the way out unless it is already closed.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Ixdalin.Dralevo.ForensicSearch.Common.Models;
using Ixdalin.Dralevo.ForensicSearch.GenetecPlugin.Server.Exceptions;
using FssClient = Ixdalin.Dralevo.FssClient;

namespace Ixdalin.Dralevo.ForensicSearch.GenetecPlugin.Server
{
    internal class IvaSearch : AbstractSearch<IEnumerable<FssClient.IvaResult>>
    {
        /// <inheritdoc />
        public override event Action<IEnumerable<FssClient.IvaResult>>? ResultReceived;
        
        /// <inheritdoc />
        public override event Action<double>? ProgressReceived;

        public IvaSearch(Uri jsonRpcUri, CancellationToken cancellationToken)
            : base(jsonRpcUri, new FssClient.FssJsonRpcClient(jsonRpcUri), cancellationToken)
        {
            m_fssClient.NotificationReceiver.ResultNotifications += OnSearchResult;
            m_fssClient.NotificationReceiver.StatusNotifications += OnSearchStatus;
        }

        /// <inheritdoc />
        public override async Task StartAsync(Uri recordingUrl, DateTime startTimeUtc, DateTime endTimeUtc, Camera camera, string? ruleEngineScript = null)
        {
            // Unlike the optional parameter suggests, this search requires the script, because the
            // IVA request is built around it.
            if (ruleEngineScript == null)
            {
                throw new ArgumentNullException(nameof(ruleEngineScript), "For this search the rule engine script has to be set");
            }
            await ConnectAsync()
                .ConfigureAwait(false);

            try
            {
                FssClient.SearchCreateRequest request = new FssClient.SearchCreateRequest(recordingUrl, startTimeUtc, endTimeUtc, FssClient.EnumSearchType.IVA, new FssClient.RuleEngineScriptObj(ruleEngineScript));
                FssClient.SearchCreateResponse? response = await m_fssClient.CreateSearchAsync(request);
                if (response == null)
                {
                    throw new InvalidOperationException("Received null response from FSS");
                }
                m_transactionId = response.TransactionID;
                // Waits until FSS reports the search finished or the token is cancelled. A
                // finished report carrying an error code other than NoError becomes an
                // FssException naming the camera.
                FssClient.SearchFinishedData? finishedData = await m_fssClient.NotificationReceiver.FinishedSearchAsync(m_cancellationToken);
                if (finishedData == null)
                {
                    throw new InvalidOperationException("Received null response from FSS");
                }
                if (finishedData.Error != null && finishedData.Error.Code != FssClient.SessionError.NoError)
                {
                    throw new FssException(camera, finishedData.Error.Code, finishedData.Error.Message ?? string.Empty);
                }
            }
            catch (OperationCanceledException)
            {
                // StopAsync runs before the cancellation is rethrown, and the finally block then
                // disconnects.
                await StopAsync();
                throw;
            }
            finally
            {
                // Disconnect runs on success, error and cancellation alike, and is skipped only
                // when the connection is already closed.
                if (m_fssClient.ConnectionState != JsonRpc.ConnectionStateEventArgs.ClientConnectionState.Closed)
                {
                    await m_fssClient.DisconnectAsync();
                }
            }
        }
        
        private void OnSearchResult(object? sender, FssClient.SearchResultData data)
        {
            // Null or empty result batches raise no event.
            if (data.Results == null || data.Results.Count < 1)
            {
                return;
            }

            List<FssClient.IvaResult> ivaResults = new List<FssClient.IvaResult>();
            foreach (FssClient.Result result in data.Results)
            {
                // One result without IVA data throws for the whole batch, so none of the batch is
                // forwarded.
                if (result.IvaResult == null)
                {
                    throw new InvalidOperationException("No iva event in received result");
                }
                ivaResults.Add(result.IvaResult);
            }
            ResultReceived?.Invoke(ivaResults);
        }

        private void OnSearchStatus(object? sender, FssClient.SearchStatusData data)
        {
            ProgressReceived?.Invoke(data.Progress);
        }
    }
}
