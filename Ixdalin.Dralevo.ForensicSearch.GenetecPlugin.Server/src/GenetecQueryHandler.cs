/*
 * Dispatches incoming client queries and tracks running searches so they can be cancelled by
 * message ID. The generic entry deserializes the filter JSON into the requested query data type.
 * It routes config and IVA searches to the typed overload and hands every other query to the
 * database query handler. The typed overload registers a CancellationTokenSource under the message
 * ID, runs the search in its own DI scope, and removes the entry when the search returns.
 * QueryCancelledAsync looks up that same entry to cancel it.
 */
using System;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;
using System.Text.Json;
using Ixdalin.Dralevo.ForensicSearch.Common;
using Ixdalin.Dralevo.ForensicSearch.Common.Models;
using Ixdalin.Dralevo.ForensicSearch.Infrastructure.ForensicSearch.Interfaces;
using FssClient = Ixdalin.Dralevo.FssClient;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Logging;

namespace Ixdalin.Dralevo.ForensicSearch.GenetecPlugin.Server
{
    internal sealed class GenetecQueryHandler : IQueryHandler, IDisposable
    {
        private readonly ILogger<GenetecQueryHandler> m_logger;
        private readonly IServiceProvider m_serviceProvider;

        /// <summary>
        /// Maps a query's message ID to the token source of its running search. Dictionary.Add
        /// throws on a duplicate key, so a second query with a message ID still in use is rejected.
        /// </summary>
        private readonly Dictionary<int, CancellationTokenSource> m_cancellationTokenSources = new Dictionary<int, CancellationTokenSource>();

        public GenetecQueryHandler(ILogger<GenetecQueryHandler> logger, IServiceProvider serviceProvider)
        {
            m_logger = logger;
            m_serviceProvider = serviceProvider;
        }

        public Task QueryReceivedAsync<TQueryData>(Source source, string? filterData)
        {
            // The client sends the query data as JSON in FilterData. The two searches run here;
            // the database queries go to the database query handler.
            IQueryData queryData = (IQueryData?)JsonSerializer.Deserialize<TQueryData>(filterData!)
                ?? throw new ArgumentException("The query carries no query data", nameof(filterData));
            // Config searches get one CameraConfig per camera, built with an empty string, an
            // empty collection and null; IVA searches pass their configured values as they are.
            // Database queries are never registered in the dictionary, so a cancel request for
            // them only logs the warning.
            return queryData switch
            {
                ForensicConfigQueryData q => QueryReceivedAsync(source, FssClient::EnumSearchType.Config,
                    new QueryData(q.Cameras.Select(c => new CameraConfig(c, string.Empty, [], null)).ToList(), q.StartTimeUtc, q.EndTimeUtc)),
                ForensicIvaQueryData q => QueryReceivedAsync(source, FssClient::EnumSearchType.IVA,
                    new QueryData(q.Configs.Values.ToList(), q.StartTimeUtc, q.EndTimeUtc)),
                _ => m_serviceProvider.GetRequiredService<IDatabaseQueryHandler>().QueryReceivedAsync(source, queryData, CancellationToken.None),
            };
        }

        public async Task QueryReceivedAsync(Source source, FssClient::EnumSearchType type, QueryData queryData)
        {
            m_logger.LogTrace("Received query {MessageId}, {QuerySource}, {EnumSearchType}", source.MessageId, source.QuerySource, type);
            CancellationTokenSource cancellationTokenSource = new CancellationTokenSource();
            lock (m_cancellationTokenSources)
            {
                m_cancellationTokenSources.Add(source.MessageId, cancellationTokenSource);
            }
            // Each search resolves its ISearchHandler from a fresh scope, so scoped services are
            // not shared between queries; the scope is disposed after the entry is removed.
            using (IServiceScope scope = m_serviceProvider.CreateScope())
            {
                await scope.ServiceProvider.GetRequiredService<ISearchHandler>().SearchAsync(source, type, queryData, cancellationTokenSource.Token);
                lock (m_cancellationTokenSources)
                {
                    m_cancellationTokenSources.Remove(source.MessageId);
                }
            }
        }

        public Task QueryCancelledAsync(Source source)
        {
            m_logger.LogTrace("Received cancel request for query {MessageId}", source.MessageId);
            lock (m_cancellationTokenSources)
            {
                // A missing entry means the search has not registered yet, or has already finished
                // or been cancelled.
                if (m_cancellationTokenSources.TryGetValue(source.MessageId, out CancellationTokenSource? cancellationTokenSource))
                {
                    // The token is cancelled before the source is disposed and removed. The later
                    // Remove in the search overload then finds no key and does nothing.
                    cancellationTokenSource.Cancel();
                    cancellationTokenSource.Dispose();
                    m_cancellationTokenSources.Remove(source.MessageId);
                }
                else
                {
                    m_logger.LogWarning("Query was not created yet or already cancelled");
                }
            }
            return Task.CompletedTask;
        }

        public void Dispose()
        {
            foreach (CancellationTokenSource cancellationTokenSource in m_cancellationTokenSources.Values)
            {
                cancellationTokenSource.Dispose();
            }
        }
    }
}
