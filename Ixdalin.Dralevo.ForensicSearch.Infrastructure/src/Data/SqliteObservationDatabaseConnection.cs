/*
 * Keeps observations in SQLite: one row each, holding its camera id as text, times as ticks,
 * category, box, trajectory as JSON and optional image, plus one attribute row per key.
 * AddOrUpdateObservationAsync writes the row and then replaces the attribute rows, all in one
 * transaction. Each query builds its camera and time filter with CameraAndTimeFilter, which adds
 * its parameters to the command it then runs. GetObservationsAsync folds the joined rows, one per
 * attribute, back into observations. Every method except IsFull needs the base class's Connect to
 * have run first, or Open throws.
 */
using System.Text.Json;
using Ixdalin.Dralevo.ForensicSearch.Common.Models;
using Ixdalin.Dralevo.ForensicSearch.Common.Services;
using Microsoft.Data.Sqlite;
using Microsoft.Extensions.Logging;

namespace Ixdalin.Dralevo.ForensicSearch.Infrastructure.Data;

/// <summary>
/// Observations (objects the cameras' metadata describes) in SQLite: one row per observation and one
/// row per attribute (key = value) of it.
/// </summary>
public sealed class SqliteObservationDatabaseConnection : SqliteDatabaseConnection, IObservationDatabaseConnection
{
    private readonly ILogger<SqliteObservationDatabaseConnection> logger;

    public SqliteObservationDatabaseConnection(ILogger<SqliteObservationDatabaseConnection> logger)
    {
        this.logger = logger;
    }

    /// <summary>
    /// True when the pages in use (page_count less the free pages that CleanUp left) reach SQLite's
    /// own limit for the database, max_page_count. False while not connected.
    /// </summary>
    public bool IsFull
    {
        get
        {
            // Checked before Open, which would throw, so IsFull can be polled before Connect.
            if (!this.IsConnected)
            {
                return false;
            }

            using var connection = this.Open();
            // Example: page_count 1000 with 200 free pages and max_page_count 800 gives 800 used
            // pages, so the database counts as full; SQLite reuses free pages before it grows.
            var usedPages = ReadPragma(connection, "page_count") - ReadPragma(connection, "freelist_count");
            return usedPages >= ReadPragma(connection, "max_page_count");
        }
    }

    /// <summary>
    /// The primary key of observation_attributes allows one value per key and observation, which
    /// matches the dictionary it is read into. The camera and time index serves the query filter,
    /// and the end_ticks index serves CleanUp.
    /// </summary>
    protected override string Schema => """
        CREATE TABLE IF NOT EXISTS observations (
            id                   INTEGER PRIMARY KEY AUTOINCREMENT,
            camera               TEXT    NOT NULL,
            start_ticks          INTEGER NOT NULL,
            end_ticks            INTEGER NOT NULL,
            category             INTEGER NOT NULL,
            box_left             REAL    NOT NULL,
            box_top              REAL    NOT NULL,
            box_width            REAL    NOT NULL,
            box_height           REAL    NOT NULL,
            trajectory           TEXT    NOT NULL,
            object_image         BLOB,
            object_image_ticks   INTEGER
        );
        CREATE INDEX IF NOT EXISTS observations_camera_time ON observations (camera, start_ticks, end_ticks);
        CREATE INDEX IF NOT EXISTS observations_end ON observations (end_ticks);
        CREATE TABLE IF NOT EXISTS observation_attributes (
            observation_id INTEGER NOT NULL REFERENCES observations (id),
            key            TEXT    NOT NULL,
            value          TEXT    NOT NULL,
            PRIMARY KEY (observation_id, key)
        );
        CREATE INDEX IF NOT EXISTS observation_attributes_key_value ON observation_attributes (key, value);
        """;

    /// <summary>
    /// An observation with a DatabaseId that is stored is updated: Start and End widen to cover
    /// both, the rest (category, box, trajectory, attributes, image) is replaced. Any other is
    /// added. Returns the observation's id.
    /// </summary>
    public async Task<int> AddOrUpdateObservationAsync(Observation observation)
    {
        ArgumentNullException.ThrowIfNull(observation);

        using var connection = this.Open();
        // The row, the removal of the old attributes and the insertion of the new ones are
        // committed together; leaving before Commit rolls them back when the transaction is
        // disposed.
        using var transaction = connection.BeginTransaction();

        long id = 0;
        // An id of 0 or less means the observation was never stored.
        if (observation.DatabaseId > 0)
        {
            using var update = connection.CreateCommand();
            // The camera is part of the condition, so an id stored for another camera matches no
            // row. Example: a row spanning 10:00 to 10:05, updated with 10:03 to 10:08, ends up
            // spanning 10:00 to 10:08.
            update.CommandText = """
                UPDATE observations
                SET start_ticks = MIN(start_ticks, $start), end_ticks = MAX(end_ticks, $end), category = $category,
                    box_left = $left, box_top = $top, box_width = $width, box_height = $height,
                    trajectory = $trajectory, object_image = $image, object_image_ticks = $imageTicks
                WHERE id = $id AND camera = $camera;
                """;
            AddObservationParameters(update, observation);
            update.Parameters.AddWithValue("$id", observation.DatabaseId);
            // No row changes when the id is gone, for example removed by CleanUp, or belongs to
            // another camera; id then stays 0 and a new row is inserted, so the returned id
            // differs from DatabaseId.
            if (await update.ExecuteNonQueryAsync().ConfigureAwait(false) > 0)
            {
                id = observation.DatabaseId;
            }
        }

        if (id == 0)
        {
            using var insert = connection.CreateCommand();
            insert.CommandText = """
                INSERT INTO observations (camera, start_ticks, end_ticks, category, box_left, box_top, box_width, box_height,
                                          trajectory, object_image, object_image_ticks)
                VALUES ($camera, $start, $end, $category, $left, $top, $width, $height, $trajectory, $image, $imageTicks);
                SELECT last_insert_rowid();
                """;
            AddObservationParameters(insert, observation);
            // last_insert_rowid reads this same connection, so it returns the row just inserted.
            id = (long)(await insert.ExecuteScalarAsync().ConfigureAwait(false))!;
        }

        // Old attributes are deleted first, so the stored set is replaced by the new one rather
        // than merged with it.
        using (var delete = connection.CreateCommand())
        {
            delete.CommandText = "DELETE FROM observation_attributes WHERE observation_id = $id;";
            delete.Parameters.AddWithValue("$id", id);
            await delete.ExecuteNonQueryAsync().ConfigureAwait(false);
        }

        using (var insertAttribute = connection.CreateCommand())
        {
            insertAttribute.CommandText = "INSERT INTO observation_attributes (observation_id, key, value) VALUES ($id, $key, $value);";
            insertAttribute.Parameters.AddWithValue("$id", id);
            var key = insertAttribute.Parameters.Add("$key", SqliteType.Text);
            var value = insertAttribute.Parameters.Add("$value", SqliteType.Text);
            // Null attributes leave the observation with no attribute rows.
            foreach (var attribute in observation.Attributes ?? new Dictionary<string, string>())
            {
                key.Value = attribute.Key;
                value.Value = attribute.Value;
                await insertAttribute.ExecuteNonQueryAsync().ConfigureAwait(false);
            }
        }

        transaction.Commit();
        // An id above int.MaxValue throws OverflowException instead of wrapping.
        return checked((int)id);
    }

    /// <summary>
    /// The attribute values of the observations of these cameras that overlap the time range, per
    /// category. A category whose observations carry no attribute is listed with no values.
    /// </summary>
    public async Task<IDictionary<Category, IEnumerable<AttributeValue>>> GetAvailableAttributesAsync(
        DatabaseAvailableAttributeQueryData data,
        CancellationToken ct = default)
    {
        ArgumentNullException.ThrowIfNull(data);

        var result = new Dictionary<Category, IEnumerable<AttributeValue>>();
        // With no cameras the result is empty and no connection is opened.
        if (data.Cameras.Count == 0)
        {
            return result;
        }

        using var connection = this.Open();
        using var command = connection.CreateCommand();
        // The LEFT JOIN keeps observations that have no attributes as a single row with null key
        // and value, and DISTINCT collapses pairs that several observations share. The ordering
        // sorts each category's values by key, then by value.
        command.CommandText = $"""
            SELECT DISTINCT o.category, a.key, a.value
            FROM observations o LEFT JOIN observation_attributes a ON a.observation_id = o.id
            WHERE {CameraAndTimeFilter(command, data.Cameras, data.StartTimeUtc, data.EndTimeUtc)}
            ORDER BY o.category, a.key, a.value;
            """;

        using var reader = await command.ExecuteReaderAsync(ct).ConfigureAwait(false);
        while (await reader.ReadAsync(ct).ConfigureAwait(false))
        {
            var category = (Category)reader.GetInt32(0);
            if (!result.TryGetValue(category, out var values))
            {
                values = new List<AttributeValue>();
                result.Add(category, values);
            }

            // A null key is the LEFT JOIN row of an observation without attributes: its category
            // is added above but gets no value.
            if (!reader.IsDBNull(1))
            {
                ((List<AttributeValue>)values).Add(new AttributeValue(reader.GetString(1), reader.GetString(2)));
            }
        }

        return result;
    }

    /// <summary>
    /// The observations of these cameras that overlap the time range, are of the selected category,
    /// have every included attribute value and none of the excluded ones; earliest first.
    /// </summary>
    public async Task<IEnumerable<Observation>> GetObservationsAsync(
        DatabaseAttributeQueryData data,
        CancellationToken ct = default)
    {
        ArgumentNullException.ThrowIfNull(data);

        if (data.Cameras.Count == 0)
        {
            return [];
        }

        using var connection = this.Open();
        using var command = connection.CreateCommand();
        // The camera and time parameters are already on the command; the category parameter
        // follows.
        var filter = CameraAndTimeFilter(command, data.Cameras, data.StartTimeUtc, data.EndTimeUtc) + " AND o.category = $category";
        command.Parameters.AddWithValue("$category", (int)data.SelectedAttributes.Category);

        var index = 0;
        // Each included pair adds its own EXISTS clause with numbered parameters, so an
        // observation must carry every one. Example: Included color=red and type=car adds
        // $ik0/$iv0 and $ik1/$iv1. Distinct drops repeated pairs, as AttributeValue's equality
        // counts them.
        foreach (var included in data.SelectedAttributes.Included.Distinct())
        {
            filter += $" AND EXISTS (SELECT 1 FROM observation_attributes i WHERE i.observation_id = o.id AND i.key = $ik{index} AND i.value = $iv{index})";
            command.Parameters.AddWithValue($"$ik{index}", included.Key);
            command.Parameters.AddWithValue($"$iv{index}", included.Value);
            index++;
        }

        // Restarting the count cannot clash, because these parameters use the $ek and $ev
        // prefixes.
        index = 0;
        foreach (var excluded in data.SelectedAttributes.Excluded.Distinct())
        {
            filter += $" AND NOT EXISTS (SELECT 1 FROM observation_attributes e WHERE e.observation_id = o.id AND e.key = $ek{index} AND e.value = $ev{index})";
            command.Parameters.AddWithValue($"$ek{index}", excluded.Key);
            command.Parameters.AddWithValue($"$ev{index}", excluded.Value);
            index++;
        }

        // The filter only decides which observations match; the join still returns every attribute
        // of each match, not only the requested ones. Ordering by start and then id keeps the rows
        // of one observation together, which the loop below relies on.
        command.CommandText = $"""
            SELECT o.id, o.camera, o.start_ticks, o.end_ticks, o.category, o.box_left, o.box_top, o.box_width, o.box_height,
                   o.trajectory, o.object_image, o.object_image_ticks, a.key, a.value
            FROM observations o LEFT JOIN observation_attributes a ON a.observation_id = o.id
            WHERE {filter}
            ORDER BY o.start_ticks, o.id;
            """;

        var observations = new List<Observation>();
        using var reader = await command.ExecuteReaderAsync(ct).ConfigureAwait(false);
        while (await reader.ReadAsync(ct).ConfigureAwait(false))
        {
            var id = reader.GetInt32(0);
            // A new observation starts whenever the id changes. Example: the rows (5, color, red),
            // (5, type, car), (7, null, null) give observation 5 with two attributes and
            // observation 7 with none.
            if (observations.Count == 0 || observations[^1].DatabaseId != id)
            {
                observations.Add(new Observation(
                    id,
                    Guid.Parse(reader.GetString(1)),
                    FromTicks(reader.GetInt64(2)),
                    FromTicks(reader.GetInt64(3)),
                    (Category)reader.GetInt32(4),
                    new BoundingBox(reader.GetFloat(5), reader.GetFloat(6), reader.GetFloat(7), reader.GetFloat(8)),
                    JsonSerializer.Deserialize<List<Point>>(reader.GetString(9)) ?? [],
                    new Dictionary<string, string>(),
                    reader.IsDBNull(10) ? [] : (byte[])reader.GetValue(10),
                    reader.IsDBNull(11) ? null : FromTicks(reader.GetInt64(11))));
            }

            if (!reader.IsDBNull(12))
            {
                // The table's primary key keeps keys unique per observation, so this Add meets no
                // duplicate.
                observations[^1].Attributes.Add(reader.GetString(12), reader.GetString(13));
            }
        }

        return observations;
    }

    /// <summary>Removes the observations (and their attributes) that ended before now less the retention period.</summary>
    public override void CleanUp(TimeSpan retentionPeriod)
    {
        // Example: with a 30-day retention, an observation that ended one tick before now less 30
        // days is removed, and one ending exactly at the cutoff is kept, because the comparison is
        // strict.
        var cutoff = ToTicks(DateTime.UtcNow - retentionPeriod);

        using var connection = this.Open();
        using var transaction = connection.BeginTransaction();
        using var deleteAttributes = connection.CreateCommand();
        // Attributes go first, because they are found through the ids of the observations that are
        // about to be removed; deleting the observations first would leave those attribute rows
        // behind.
        deleteAttributes.CommandText = """
            DELETE FROM observation_attributes
            WHERE observation_id IN (SELECT id FROM observations WHERE end_ticks < $cutoff);
            """;
        deleteAttributes.Parameters.AddWithValue("$cutoff", cutoff);
        deleteAttributes.ExecuteNonQuery();

        using var deleteObservations = connection.CreateCommand();
        deleteObservations.CommandText = "DELETE FROM observations WHERE end_ticks < $cutoff;";
        deleteObservations.Parameters.AddWithValue("$cutoff", cutoff);
        var removed = deleteObservations.ExecuteNonQuery();
        transaction.Commit();

        this.logger.LogInformation("Removed {Count} observations that ended before {Cutoff:o}", removed, FromTicks(cutoff));
    }

    /// <summary>
    /// The filter on cameras (o.camera one of theirs) and on the time range (the observation
    /// overlaps it, ends included), with its parameters added to the command.
    /// </summary>
    private static string CameraAndTimeFilter(SqliteCommand command, ICollection<Camera> cameras, DateTime startTimeUtc, DateTime endTimeUtc)
    {
        // One numbered parameter per camera. Example: two cameras give "o.camera IN ($c0, $c1)".
        var names = new List<string>();
        foreach (var camera in cameras)
        {
            var name = "$c" + names.Count;
            command.Parameters.AddWithValue(name, camera.Id.ToString());
            names.Add(name);
        }

        // The observation must start no later than the range's end and end no earlier than its
        // start. Example: with a range of 10:00 to 11:00, an observation from 9:50 to 10:00 and
        // one from 11:00 to 11:10 both match, and one from 9:00 to 9:59 does not.
        command.Parameters.AddWithValue("$start", ToTicks(startTimeUtc));
        command.Parameters.AddWithValue("$end", ToTicks(endTimeUtc));
        return $"o.camera IN ({string.Join(", ", names)}) AND o.start_ticks <= $end AND o.end_ticks >= $start";
    }

    /// <summary>
    /// These names serve both the UPDATE and the INSERT text; only the update adds $id itself.
    /// </summary>
    private static void AddObservationParameters(SqliteCommand command, Observation observation)
    {
        command.Parameters.AddWithValue("$camera", observation.Camera.ToString());
        command.Parameters.AddWithValue("$start", ToTicks(observation.Start));
        command.Parameters.AddWithValue("$end", ToTicks(observation.End));
        command.Parameters.AddWithValue("$category", (int)observation.Category);
        command.Parameters.AddWithValue("$left", observation.BoundingBox.Left);
        command.Parameters.AddWithValue("$top", observation.BoundingBox.Top);
        command.Parameters.AddWithValue("$width", observation.BoundingBox.Width);
        command.Parameters.AddWithValue("$height", observation.BoundingBox.Height);
        command.Parameters.AddWithValue("$trajectory", JsonSerializer.Serialize(observation.Trajectory ?? []));
        // An empty image is stored as NULL, which GetObservationsAsync reads back as an empty
        // array.
        command.Parameters.AddWithValue("$image", observation.ObjectImage is { Count: > 0 } image ? (object)image.ToArray() : DBNull.Value);
        command.Parameters.AddWithValue("$imageTicks", observation.ObjectImageTimestamp is { } time ? (object)ToTicks(time) : DBNull.Value);
    }

    private static long ReadPragma(SqliteConnection connection, string name)
    {
        using var command = connection.CreateCommand();
        // The name is one of this class's constants, never a value from outside.
        command.CommandText = "PRAGMA " + name + ";";
        return (long)command.ExecuteScalar()!;
    }
}
