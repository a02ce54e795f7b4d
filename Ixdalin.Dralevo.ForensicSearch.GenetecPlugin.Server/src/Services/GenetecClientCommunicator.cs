/*
 * Sends forensic search answers back to Genetec clients through the engine's report manager, each
 * payload serialised to JSON inside a one-row DataSet. Long-running searches collect IVA events
 * and progress per Source in a dictionary that is locked on every access. AddIntermediateResult
 * and UpdateProgress fill that dictionary, SendPollingData drains the events for a query, and
 * SendFinished or SendError drop the entry. The class also answers version and server-state
 * requests, each followed by a query-completed signal.
 */
using Ixdalin.Dralevo.ForensicSearch.Common.Models;
using Ixdalin.Dralevo.ForensicSearch.Common.Services;
using Ixdalin.Dralevo.ForensicSearch.GenetecPlugin.Common;
using Ixdalin.Dralevo.ForensicSearch.GenetecPlugin.Common.Extensions;
using Ixdalin.Dralevo.ForensicSearch.GenetecPlugin.Server.Models;
using Ixdalin.Dralevo.ForensicSearch.Infrastructure.ForensicSearch.Interfaces;
using Ixdalin.Dralevo.ForensicSearch.Infrastructure.ForensicSearch.Models;
using Genetec.Sdk;
using Genetec.Sdk.Queries;
using Genetec.Sdk.Workflows;
using System;
using System.Collections.Generic;
using System.Data;
using System.Globalization;
using System.Linq;
using System.Text.Json;

namespace Ixdalin.Dralevo.ForensicSearch.GenetecPlugin.Server.Services;

internal sealed class GenetecClientCommunicator : IClientCommunicator
{
    private IEngine engine;
    private RoleInstanceData roleInstanceData;
    private IObservationDatabaseConnection databaseConnection;
    /// <summary>
    /// Keyed by Source, so Source equality decides whether two calls share an entry. Every read and
    /// write happens under lock(pollingData).
    /// </summary>
    private readonly Dictionary<Source, PollingData> pollingData;

    public GenetecClientCommunicator(IEngine engine, RoleInstanceData roleInstanceData, IObservationDatabaseConnection databaseConnection)
    {
        this.engine = engine;
        this.roleInstanceData = roleInstanceData;
        this.databaseConnection = databaseConnection;
        this.pollingData = [];
    }

    /// <summary>
    /// Sends one successful result without a query-completed signal, so closing the query is left
    /// to a later call.
    /// </summary>
    public void SendResult(Source source, object result)
    {
        ReportManager reportManager = engine.ReportManager;
        int messageId = source.MessageId;
        var queryResult = new ReportQueryResults
        {
            QuerySource = source.QuerySource,
            Results = WrapInDataSet(result),
            ReportQueryType = (ReportQueryType)QueryType.VmsForensicSearch,
            Succeeded = true,
            ResultSource = source.PluginGuid,
            Error = new QueryResultError(),
            WaitForCompletion = false
        };

        reportManager.SendQueryResult(messageId, queryResult);
    }

    public void AddIntermediateResult<T>(Source source, T result)
    {
        lock (pollingData)
        {
            if (!pollingData.TryGetValue(source, out var data))
            {
                data = new PollingData();
                pollingData.Add(source, data);
            }

            // An entry is created for any T, but only IvaEvent results are stored. Values of other
            // types are dropped and leave just an empty entry behind.
            if (typeof(T) == typeof(IvaEvent))
            {
                var ivaEvent = (IvaEvent)Convert.ChangeType(result, typeof(IvaEvent), CultureInfo.InvariantCulture);
                data.IvaEvents.Add(ivaEvent);
            }
        }
    }

    public void UpdateProgress(Source source, double progress)
    {
        lock (pollingData)
        {
            if (!pollingData.TryGetValue(source, out var data))
            {
                data = new PollingData();
                pollingData.Add(source, data);
            }

            // Progress is overwritten, not accumulated, so the next poll carries the last value
            // reported.
            data.Progress = progress;
        }
    }

    public void SendPollingData(Source source, Guid queryId)
    {
        lock (pollingData)
        {

            // The entry is found by query id rather than by the given Source, so a poll request
            // with its own message id can read the data gathered for the search. SingleOrDefault
            // throws if two keys share the same query id.
            var newSource = pollingData.Keys.SingleOrDefault(s => s.QueryId == queryId);
            if (newSource != null)
            {
                var data = pollingData[newSource];

                ReportManager reportManager = engine.ReportManager;
                // The reply goes to the polling request's message id, not to the message id of the
                // search that produced the data.
                int messageId = source.MessageId;
                var queryResult = new ReportQueryResults
                {
                    QuerySource = source.QuerySource,
                    Results = WrapInDataSet(data),
                    ReportQueryType = (ReportQueryType)QueryType.VmsForensicSearch,
                    Succeeded = true,
                    ResultSource = source.PluginGuid,
                    Error = new QueryResultError(),
                    WaitForCompletion = false
                };

                reportManager.SendQueryResult(messageId, queryResult);
                // Events are cleared after sending while progress is kept, so each poll returns
                // only the events added since the previous poll. For example, 3 events, a poll,
                // then 2 more events means the next poll carries 2.
                data.IvaEvents.Clear();
            }
        }

        // Completion is signalled even when no entry matched, so a poll for an unknown query ends
        // with no result rows.
        engine.ReportManager.SendQueryCompleted(source.MessageId, source.QuerySource, source.PluginGuid);
    }

    public void SendFinished(Source source)
    {
        lock (pollingData)
        {
            // Removing the entry under the lock discards any events that were never polled for
            // this source.
            pollingData.Remove(source);
        }

        engine.ReportManager.SendQueryCompleted(source.MessageId, source.QuerySource, source.PluginGuid);
    }

    public void SendError(Source source, ErrorData errorData)
    {
        lock (pollingData)
        {
            pollingData.Remove(source);
        }

        // The query completes as failed with InternalError, carrying the error data serialised to
        // JSON as its message.
        engine.ReportManager.SendQueryCompleted(source.MessageId, source.QuerySource, source.PluginGuid, false, ReportError.InternalError, JsonSerializer.Serialize(errorData));
    }

    public void SendVersionData(Source source)
    {
        // A missing role, or a configuration that deserialises to null, throws before anything is
        // sent to the client.
        var role = engine.GetEntityOrNull<Genetec.Sdk.Entities.Role>(roleInstanceData.RoleGuid)
                ?? throw new InvalidOperationException($"Could not get role with {roleInstanceData.RoleGuid}");

        var config = JsonSerializer.Deserialize<PluginConfig>(role.SpecificConfiguration)
            ?? throw new InvalidOperationException("Role is not properly configured");

        ReportManager reportManager = engine.ReportManager;
        int messageId = source.MessageId;
        var queryResult = new ReportQueryResults
        {
            QuerySource = source.QuerySource,
            Results = WrapInDataSet(config with { CamerasToStore = null }),
            ReportQueryType = (ReportQueryType)QueryType.VmsForensicSearch,
            Succeeded = true,
            ResultSource = source.PluginGuid,
            Error = new QueryResultError(),
            WaitForCompletion = false
        };

        reportManager.SendQueryResult(messageId, queryResult);

        engine.ReportManager.SendQueryCompleted(source.MessageId, source.QuerySource, source.PluginGuid);
    }

    public void SendState(Source source)
    {
        var state = ServerState.Ok;
        // DatabaseFull is the only state other than Ok that this method reports.
        if (databaseConnection.IsFull)
        {
            state = ServerState.DatabaseFull;
        }

        ReportManager reportManager = engine.ReportManager;
        int messageId = source.MessageId;
        var queryResult = new ReportQueryResults
        {
            QuerySource = source.QuerySource,
            Results = WrapInDataSet(state),
            ReportQueryType = (ReportQueryType)QueryType.VmsForensicSearch,
            Succeeded = true,
            ResultSource = source.PluginGuid,
            Error = new QueryResultError(),
            WaitForCompletion = false
        };

        reportManager.SendQueryResult(messageId, queryResult);

        engine.ReportManager.SendQueryCompleted(source.MessageId, source.QuerySource, source.PluginGuid);
    }

    /// <summary>
    /// Builds one table with one string column named by SharedReportData.DataFieldName and one row
    /// holding the whole result as JSON. Clients read that single cell and deserialise it.
    /// </summary>
    private static DataSet WrapInDataSet(object result)
    {
        var dataTable = new DataTable();
        dataTable.Columns.Add(SharedReportData.DataFieldName, typeof(string));
        var newRow = dataTable.NewRow();
        newRow[SharedReportData.DataFieldName] = JsonSerializer.Serialize(result);
        dataTable.Rows.Add(newRow);

        return new DataSet { Tables = { dataTable } };
    }
}
