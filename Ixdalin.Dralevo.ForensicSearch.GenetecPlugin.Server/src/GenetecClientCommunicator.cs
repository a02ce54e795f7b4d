/*
 * Reports search output back to the Genetec client for one query, which is identified by the
 * Source passed to each method. Final results go through the report manager as a custom report
 * query result. Intermediate results and progress are raised as custom event instances whose JSON
 * message pairs the query ID with the payload. SendFinished and SendError close the query through
 * SendQueryCompleted. The two custom event IDs are resolved once at construction and reused on
 * every raise.
 */
using System;
using System.Data;
using System.Text.Json;
using Ixdalin.Dralevo.ForensicSearch.Common;
using Ixdalin.Dralevo.ForensicSearch.Common.Models;
using Ixdalin.Dralevo.ForensicSearch.GenetecPlugin.Common;
using Genetec.Sdk;
using Genetec.Sdk.Entities.CustomEvents;
using Genetec.Sdk.Events;
using Genetec.Sdk.Queries;
using Genetec.Sdk.Workflows;
using Microsoft.Extensions.Logging;

namespace Ixdalin.Dralevo.ForensicSearch.GenetecPlugin.Server
{
    public class GenetecClientCommunicator : IClientCommunicator
    {
        private readonly ILogger<GenetecClientCommunicator> m_logger;
        private readonly IEngine m_engine;
        /// <summary>
        /// Numeric IDs of the progress and intermediate-result custom events, looked up from their
        /// GUIDs in the constructor.
        /// </summary>
        private readonly int m_progressEventId;
        private readonly int m_intermediateResultEventId;

        public GenetecClientCommunicator(ILogger<GenetecClientCommunicator> logger, IEngine engine)
        {
            m_logger = logger;
            m_engine = engine;

            m_progressEventId = GenetecTools.GetCustomEventId(engine, GenetecPlugin.Common.GUIDs.ForensicSearchProgressEvent);
            m_intermediateResultEventId = GenetecTools.GetCustomEventId(engine, GenetecPlugin.Common.GUIDs.ForensicSearchIntermediateResultEvent);
        }

        public void SendResult(Source source, object result)
        {
            ReportManager reportManager = m_engine.ReportManager;
            int sourceMsgId = source.MessageId;
            // The payload travels as a one-table DataSet. Succeeded is true and the error is a
            // fresh QueryResultError, so this path never reports a failure itself.
            ReportQueryResults reportQueryResult = new ReportQueryResults
            {
                QuerySource = source.QuerySource,
                Results = WrapInDataSet(result),
                ReportQueryType = ReportQueryType.CustomReport,
                Succeeded = true,
                ResultSource = source.PluginGuid,
                Error = new QueryResultError(),
                WaitForCompletion = false
            };
            reportManager.SendQueryResult(sourceMsgId, reportQueryResult);
        }

        public void SendIntermediateResult<T>(Source source, T result)
        {
            try
            {
                // Anything other than a CustomEventInstance, null included, is only logged.
                // Exceptions are caught and logged too, so a failed intermediate send never
                // reaches the caller.
                if (m_engine.ActionManager.BuildEvent(EventType.CustomEventInstance, source.PluginGuid) is CustomEventInstance customEvent)
                {
                    customEvent.Id = new CustomEventId(m_intermediateResultEventId);
                    // The message is the JSON of a QueryEvent holding the query ID next to the
                    // result, so one event ID can carry results for different queries.
                    customEvent.Message = JsonSerializer.Serialize(new QueryEvent<T>(source.QueryId, result));
                    m_engine.ActionManager.RaiseEvent(customEvent);
                }
                else
                {
                    m_logger.LogError("Sending the result failed");
                }
            }
            catch (Exception ex)
            {
                m_logger.LogError(ex, "error");
            }
        }

        public void SendProgress(Source source, double progress)
        {
            try
            {
                if (m_engine.ActionManager.BuildEvent(EventType.CustomEventInstance, source.PluginGuid) is CustomEventInstance customEvent)
                {
                    customEvent.Id = new CustomEventId(m_progressEventId);
                    // Progress uses the same envelope as intermediate results, with the double
                    // wrapped in a ProgressEvent, and differs only in its custom event ID.
                    customEvent.Message = JsonSerializer.Serialize(new QueryEvent<ProgressEvent>(source.QueryId, new ProgressEvent(progress)));
                    m_engine.ActionManager.RaiseEvent(customEvent);
                }
                else
                {
                    m_logger.LogError("Sending the progress failed");
                }
            }
            catch (Exception ex)
            {
                m_logger.LogError(ex, "error");
            }
        }

        public void SendFinished(Source source)
        {
            m_engine.ReportManager.SendQueryCompleted(source.MessageId, source.QuerySource, source.PluginGuid, true, ReportError.NoError, null);
        }

        public void SendError(Source source, ErrorData errorData)
        { 
            // Failure is always reported as WebServiceAvailabilityFailure, whatever the ErrorData
            // holds; the details travel as the serialized ErrorData text.
            m_engine.ReportManager.SendQueryCompleted(source.MessageId, source.QuerySource, source.PluginGuid, false, ReportError.WebServiceAvailabilityFailure, JsonSerializer.Serialize(errorData));
        }

        /// <summary>
        /// Serializes the whole result to JSON and stores it in the single row of a one-column
        /// string table named data; for example, a list of two results becomes one row holding the
        /// two-element JSON array text.
        /// </summary>
        private static DataSet WrapInDataSet(object result)
        {
            DataTable resultTable = new DataTable();
            resultTable.Columns.Add("data", typeof(string));
            DataRow resultRow = resultTable.NewRow();
            resultRow["data"] = JsonSerializer.Serialize(result);
            resultTable.Rows.Add(resultRow);
            return new DataSet
            {
                Tables = { resultTable }
            };
        }
    }
}
