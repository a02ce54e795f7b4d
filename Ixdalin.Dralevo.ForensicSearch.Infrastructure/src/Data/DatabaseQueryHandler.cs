using Ixdalin.Dralevo.ForensicSearch.Common.Models;
using Ixdalin.Dralevo.ForensicSearch.Common.Services;
using Ixdalin.Dralevo.ForensicSearch.Infrastructure.ForensicSearch.Interfaces;
using Microsoft.Extensions.Logging;

namespace Ixdalin.Dralevo.ForensicSearch.Infrastructure.Data;

/// <summary>
/// Answers the database queries from the observation database, the way the searches answer: the
/// available attribute values per category as one result; the matching observations as one IvaEvent
/// result each, camera after camera, with the progress (share of cameras done) kept for polling;
/// then completion. A failure reaches the caller, which answers it with the error.
/// </summary>
public sealed class DatabaseQueryHandler : IDatabaseQueryHandler
{
    private readonly ILogger<DatabaseQueryHandler> logger;
    private readonly IObservationDatabaseConnection database;
    private readonly IClientCommunicator clientCommunicator;

    public DatabaseQueryHandler(
        ILogger<DatabaseQueryHandler> logger,
        IObservationDatabaseConnection database,
        IClientCommunicator clientCommunicator)
    {
        this.logger = logger;
        this.database = database;
        this.clientCommunicator = clientCommunicator;
    }

    /// <inheritdoc />
    public async Task QueryReceivedAsync(Source source, IQueryData queryData, CancellationToken cancellationToken)
    {
        ArgumentNullException.ThrowIfNull(source);

        switch (queryData)
        {
            case DatabaseAvailableAttributeQueryData available:
                var attributes = await this.database.GetAvailableAttributesAsync(available, cancellationToken).ConfigureAwait(false);
                this.clientCommunicator.SendResult(source, attributes);
                break;

            case DatabaseAttributeQueryData query:
                var done = 0;
                foreach (var camera in query.Cameras)
                {
                    var observations = await this.database.GetObservationsAsync(query with { Cameras = [camera] }, cancellationToken)
                        .ConfigureAwait(false);
                    foreach (var observation in observations)
                    {
                        this.clientCommunicator.SendResult(source, ToIvaEvent(observation, camera));
                    }

                    this.clientCommunicator.UpdateProgress(source, (double)++done / query.Cameras.Count);
                }

                this.logger.LogInformation("Answered attribute query {MessageId}: {Query}", source.MessageId, query);
                break;

            default:
                throw new NotSupportedException($"{queryData?.GetType().Name ?? "No query data"} is no database query");
        }

        this.clientCommunicator.SendFinished(source);
    }

    /// <summary>
    /// The event of an observation: its time span, the object (the observation's id, box, category
    /// and attributes by key) and its image if it has one. It triggered no rule.
    /// </summary>
    private static IvaEvent ToIvaEvent(Observation observation, Camera camera) =>
        new(
            camera,
            observation.Start,
            observation.End,
            new Rule(string.Empty, string.Empty),
            new DetectedObject(
                (uint)observation.DatabaseId,
                observation.BoundingBox,
                observation.Category,
                observation.Attributes.OrderBy(a => a.Key, StringComparer.Ordinal).Select(a => new AttributeValue(a.Key, a.Value)).ToList()),
            observation.ObjectImage.Count > 0
                ? new SnapShot(observation.ObjectImageTimestamp ?? observation.Start, observation.ObjectImage.ToArray())
                : null);
}
