/*
 * Wraps Genetec SDK queries made through an IEngine: it fetches archived thumbnails for a camera
 * at given times, pages through entity configuration reports to collect typed entities, lists
 * roles, and decides which cameras the current plugin role serves. The SDK's asynchronous
 * Begin/End queries become awaited tasks through Task.Factory.FromAsync. Most methods reject a
 * null engine before querying, and the class holds no state besides its static logger.
 * IsPluginResponsible builds on GetServerPluginRoles, and FilterCamerasForPlugin applies it to
 * each camera, so camera assignment depends on which server each plugin role and archiver
 * currently runs on.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Threading.Tasks;

using Ixdalin.Dralevo.Common;
using Ixdalin.Dralevo.ForensicSearch.Common.Models;
using Ixdalin.Dralevo.ForensicSearch.GenetecPlugin.Common.Extensions;

using Genetec.Sdk;
using Genetec.Sdk.Entities;
using Genetec.Sdk.Queries;
using Genetec.Sdk.Queries.Video;

using Microsoft.Extensions.Logging;

using Camera = Ixdalin.Dralevo.ForensicSearch.Common.Models.Camera;

namespace Ixdalin.Dralevo.ForensicSearch.GenetecPlugin.Common;

public static class GenetecTools
{
    /// <summary>
    /// Single static logger used by every method; the thumbnail methods report failures through it
    /// and return null or an empty list rather than throwing.
    /// </summary>
    private static readonly ILogger Logger = StaticLogging.CreateLogger(typeof(GenetecTools));

    /// <summary>
    /// Gets thumbnail for the specified <paramref name="cameraGuid" />
    /// </summary>
    /// <param name="cameraGuid">Camera id</param>
    /// <param name="time">Time of the thumbnail (in UTC)</param>
    /// <param name="maxWidth">Width of the thumbnail</param>
    /// <returns>Thumbnail</returns>
    public static async Task<byte[]?> GetThumbnailBytesAsync(IEngine? engine,
                                                             Guid cameraGuid,
                                                             DateTime time,
                                                             int maxWidth)
    {
        // A null engine is rejected before the try block, so it surfaces as ArgumentNullException
        // instead of being logged and turned into null.
        if (engine is null)
        {
            throw new ArgumentNullException(nameof(engine));
        }

        try
        {
            // The query is cast with as; if the report manager returns anything other than a
            // VideoThumbnailQuery, the method returns null without querying.
            var thumbnailQuery = engine.ReportManager.CreateReportQuery(ReportType.Thumbnail) as VideoThumbnailQuery;

            if (thumbnailQuery is null)
            {
                return null;
            }

            // The timeout has to be set before BeginQuery below, because the query starts there.
            thumbnailQuery.QueryTimeout = 100000;

            // Only one timestamp is added for cameraGuid, so only the first result row is read
            // below.
            thumbnailQuery.AddTimestamp(cameraGuid, time, maxWidth);

            // FromAsync pairs BeginQuery with EndQuery into a task that completes when the SDK
            // finishes; ConfigureAwait(false) lets the rest run without returning to the caller's
            // synchronization context.
            var result = await Task
                          .Factory.FromAsync<QueryCompletedEventArgs>(
                                                                      thumbnailQuery.BeginQuery(null,
                                                                                                null),
                                                                      asyncResult =>
                                                                          thumbnailQuery
                                                                             .EndQuery(asyncResult))
                          .ConfigureAwait(false);

            // An empty result table throws IndexOutOfRangeException and a DBNull value throws
            // InvalidCastException; both are caught below and turned into null.
            var thumbnail = (byte[])result.Data.Rows[0]["Thumbnail"];

            if (thumbnail is null)
            {
                Logger.LogWarning("Retrieved thumbnail is null for time {Time}", time);

                return null;
            }

            // An empty array is handled like a missing image, so callers get either a non-empty
            // byte array or null.
            if (thumbnail.Length is 0)
            {
                Logger.LogWarning("Retrieved thumbnail is empty for time {Time}", time);

                return null;
            }

            return thumbnail;
        }
        catch (Exception e)
        {
            Logger.LogError(e, "Getting thumbnail failed");
        }

        // Reached only after an exception was logged; the caller sees the same null as for a
        // missing thumbnail.
        return null!;
    }

    /// <summary>
    /// Gets thumbnail for the specified <paramref name="cameraGuid" />
    /// </summary>
    /// <param name="cameraGuid">Camera id</param>
    /// <param name="timeUtc">Time of the thumbnail (in UTC)</param>
    /// <param name="maxWidth">Width of the thumbnail</param>
    /// <returns>Thumbnail</returns>
    /// <exception cref="ArgumentException">If <paramref name="timeUtc" /> is not UTC</exception>
    public static async Task<Bitmap?> GetThumbnailAsync(IEngine? engine,
                                                        Guid cameraGuid,
                                                        DateTime timeUtc,
                                                        int maxWidth)
    {
        // The UTC check runs first, so a local or unspecified time throws ArgumentException even
        // when engine is null; the null engine check happens inside GetThumbnailBytesAsync.
        if (timeUtc.Kind is not DateTimeKind.Utc)
        {
            throw new ArgumentException("has to be UTC", nameof(timeUtc));
        }

        var bytes = await GetThumbnailBytesAsync(engine, cameraGuid, timeUtc, maxWidth)
                       .ConfigureAwait(false);

        // Bytes that are not a decodable image make the Bitmap constructor throw
        // ArgumentException, which propagates to the caller here, unlike in GetThumbnailsAsync.
        // The MemoryStream stays open because GDI+ reads from it for the bitmap's lifetime.
        return bytes is null
                   ? null
                   : new Bitmap(new MemoryStream(bytes));
    }

    /// <summary>
    /// Returns thumbnails for provided <paramref name="time" />
    /// </summary>
    /// <param name="cameraGuid">Camera id</param>
    /// <param name="time">Times to fetch</param>
    /// <param name="maxWidth">Max width</param>
    /// <returns>List of thumbnails for specified timestamps</returns>
    public static async Task<List<Bitmap?>> GetThumbnailsAsync(IEngine? engine,
                                                               Guid cameraGuid,
                                                               IList<DateTime> time,
                                                               int maxWidth)
    {
        if (engine is null)
        {
            throw new ArgumentNullException(nameof(engine));
        }

        try
        {
            var reportQuery = engine.ReportManager.CreateReportQuery(ReportType.Thumbnail);

            // Unlike GetThumbnailBytesAsync, an unexpected query type yields an empty list rather
            // than null.
            if (reportQuery is not VideoThumbnailQuery thumbnailQuery)
            {
                // Fallback return empty list
                return [];
            }

            thumbnailQuery.QueryTimeout = 100000;

            // Each requested time becomes one query item with the same maxWidth, and the whole
            // batch runs as a single query.
            thumbnailQuery.AddTimestamps(cameraGuid,
                                         time.Select(x => new VideoThumbnailQueryItem(x, maxWidth))
                                             .ToList());

            var result = await Task
                          .Factory.FromAsync<QueryCompletedEventArgs>(
                                                                      thumbnailQuery.BeginQuery(null,
                                                                                                null),
                                                                      asyncResult =>
                                                                          thumbnailQuery
                                                                             .EndQuery(asyncResult))
                          .ConfigureAwait(false);

            var ret = new List<Bitmap?>();

            // One entry is added per result row, in row order, with null placeholders for missing
            // or undecodable images so positions stay aligned with the rows; e.g. rows holding an
            // image, DBNull and an image give [Bitmap, null, Bitmap].
            foreach (DataRow o in result.Data.Rows)
            {
                // as yields null for DBNull or any non-byte[] value instead of throwing.
                var thumbnail = o["Thumbnail"] as byte[];

                if (thumbnail is null)
                {
                    Logger.LogWarning("Retrieved thumbnail is null for provided timestamps");

                    ret.Add(null);
                }
                else
                {
                    // Decode failures are caught per row, so one bad image does not discard the
                    // thumbnails already built.
                    try
                    {
                        ret.Add(new Bitmap(new MemoryStream(thumbnail)));
                    }
                    catch (ArgumentException e)
                    {
                        Logger.LogWarning(e, "Retrieved thumbnail could not be decoded");

                        ret.Add(null);
                    }
                }
            }

            return ret;
        }
        catch (Exception e)
        {
            Logger.LogError(e, "Getting thumbnail failed");
        }

        // Any failure in the query or the row loop returns an empty list, which looks the same as
        // a query that returned no rows.
        return new List<Bitmap?>();
    }

    /// <summary>
    /// Queries entity from Genetec Archiver and returns list of all of them.
    /// </summary>
    /// <typeparam name="TEntity">Entity</typeparam>
    /// <param name="types">Filter of the entities to fetch</param>
    /// <returns>List of found entities</returns>
    public static async Task<IList<TEntity>> QueryEntitiesAsync<TEntity>(IEngine? engine,
                                                                         params EntityType[] types)
        where TEntity : Genetec.Sdk.Entities.Entity
    {
        if (engine is null)
        {
            throw new ArgumentNullException(nameof(engine));
        }

        if (types is null)
        {
            throw new ArgumentNullException(nameof(types));
        }

        var ret = new List<TEntity>();

        // If the report manager returns anything other than an EntityConfigurationQuery, the empty
        // list is returned without querying.
        var reportQuery = engine.ReportManager.CreateReportQuery(ReportType.EntityConfiguration);

        if (reportQuery is not EntityConfigurationQuery configurationQuery)
        {
            return ret;
        }

        foreach (var type in types)
        {
            // Each requested type is added to the filter with an empty byte array as its value.
            configurationQuery.EntityTypeFilter.Add(type, Array.Empty<byte>());
        }

        // These options are set once before paging; only Page changes between the requests below,
        // starting from 1.
        configurationQuery.DownloadAllRelatedData = true;
        configurationQuery.StrictResults = true;
        configurationQuery.Page = 1;
        configurationQuery.PageSize = 10000;

        // The paging loop runs inside the delegate given to QueueUpdate and blocks on each page
        // with .Result; ret is filled there and is read only after the returned status has been
        // awaited below.
        var status = engine.QueueUpdate(() =>
        {
            var isLastPage = false;

            while (!isLastPage)
            {
                var pageResult =
                    Task
                       .Factory.FromAsync<QueryCompletedEventArgs>(
                                                                   configurationQuery.BeginQuery(null,
                                                                        null),
                                                                   asyncResult =>
                                                                       configurationQuery
                                                                          .EndQuery(asyncResult))
                       .Result;

                var rowCount = pageResult.Data.Rows.Count;
                // A page with at most PageSize rows ends the loop; e.g. with PageSize 10000, 2500
                // rows give isLastPage true and max 2500, while 10001 rows would process 10000 and
                // request the next page.
                isLastPage = rowCount <= configurationQuery.PageSize;
                var max = isLastPage
                              ? rowCount
                              : configurationQuery.PageSize;

                for (var j = 0; j < max; ++j)
                {
                    // Each row's Guid column is resolved through the engine; rows for which
                    // GetEntityOrNull returns null are logged and skipped, so ret can be shorter
                    // than the row count.
                    var entityGuid = (Guid)pageResult.Data.Rows[j]["Guid"];

                    var entity = engine.GetEntityOrNull<TEntity>(entityGuid);

                    if (entity is not null)
                    {
                        ret.Add(entity);
                    }
                    else
                    {
                        Logger.LogWarning("Fetched entity {Id} could not be found", entityGuid);
                    }
                }

                // Advanced after every page, including the last, so the query object ends one page
                // past the last one read.
                configurationQuery.Page++;
            }
        });

        // Turns the IAsyncResult returned by QueueUpdate into an awaitable task; the end method
        // does nothing because the queued work yields no value.
        await Task
           .Factory.FromAsync(status, r =>
            {
            }) //needed to pass the async result to the EndInvoke method
           .ConfigureAwait(false);

        return ret;
    }

    /// <summary>
    /// Returns all server plugin roles
    /// </summary>
    /// <returns>List of all plugin roles</returns>
    public static IList<Role> GetServerPluginRoles(IEngine? engine)
    {
        if (engine is null)
        {
            throw new ArgumentNullException(nameof(engine));
        }

        // Keeps only roles whose SubType equals Constants.ServerPlugin; the list is materialized
        // so callers can count and search it repeatedly, as IsPluginResponsible does.
        return engine.GetEntities<Role>(EntityType.Role).Where(role => role.SubType == Constants.ServerPlugin).ToList();
    }

    /// <summary>
    /// Returns all archiver roles
    /// </summary>
    /// <returns>List of all archiver roles</returns>
    public static IList<ArchiverRole> GetArchiverRoles(IEngine? engine)
    {
        if (engine is null)
        {
            throw new ArgumentNullException(nameof(engine));
        }

        return engine.GetEntities<ArchiverRole>(EntityType.Role);
    }

    /// <summary>
    /// Gives false for an unknown camera, a camera not owned by an archiver, or a missing archiver.
    /// Otherwise it is true when the archiver runs on this plugin role's server and false when
    /// another plugin role runs there; when no plugin role runs there, it is true only if this is
    /// the sole plugin role. Example: plugin roles on S1 and S2 with an archiver on S3 give false
    /// and a critical log, while a single plugin role on S1 with that archiver gives true.
    /// </summary>
    public static bool IsPluginResponsible(IEngine? engine,
                                           Guid currentPluginRoleGuid,
                                           Guid cameraGuid)
    {
        if (engine is null)
        {
            throw new ArgumentNullException(nameof(engine));
        }

        var camera = engine.GetEntityOrNull<Genetec.Sdk.Entities.Camera>(cameraGuid);

        if (camera is null)
        {
            return false;
        }

        if (camera.OwnerRoleType is RoleType.Archiver)
        {
            var pluginRoles = GetServerPluginRoles(engine);

            // Single throws InvalidOperationException if no plugin role, or more than one, has
            // currentPluginRoleGuid, and that exception leaves this method uncaught.
            var pluginRole = pluginRoles.Single(r => r.Guid == currentPluginRoleGuid);

            var archiverRole = engine.GetEntityOrNull<ArchiverRole>(camera.OwnerRole);

            if (archiverRole is null)
            {
                Logger.LogError("Archiver {Guid} does not exist", camera.OwnerRole);

                return false;
            }

            if (archiverRole.CurrentServer == pluginRole.CurrentServer)
            {
                return true;
            }

            // The current role's server already failed the check above, so any match here is a
            // different plugin role.
            if (pluginRoles.Any(r => r.CurrentServer == archiverRole.CurrentServer))
            {
                // another plugin role runs on the archiver's server
                return false;
            }

            // we don't have this server in the list of plugin servers
            // check if there is more than one plugin role
            if (pluginRoles.Count > 1)
            {
                // An archiver is not on the current server's index, this is misconfigured
                Logger.LogCritical("System misconfiguration: No plugin role for archiver {ArchiverName}! " +
                                   "Allowed configurations: 1 plugin role for all archivers or " +
                                   "a plugin role for each archiver",
                                   archiverRole.Name);

                return false;
            }

            // This could be a replicated archiver, allow it anyway?
            return true;
        }

        // Cameras owned by anything other than an archiver role are never assigned to a plugin
        // role.
        return false;
    }

    /// <summary>
    /// Keeps the accepted cameras in input order; each camera repeats the entity and plugin role
    /// lookups, and an exception for one camera aborts the whole call.
    /// </summary>
    public static IList<Camera> FilterCamerasForPlugin(
        IEngine? engine,
        Guid currentPluginRoleGuid,
        IEnumerable<Camera> cameras)
    {
        if (engine is null)
        {
            throw new ArgumentNullException(nameof(engine));
        }

        if (cameras is null)
        {
            throw new ArgumentNullException(nameof(cameras));
        }

        return cameras.Where(c => IsPluginResponsible(engine, currentPluginRoleGuid, c.Id))
                      .ToList();
    }
}
