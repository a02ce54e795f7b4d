/*
 * Serves four storage requests (save, load, get keys and delete) that arrive through the engine's
 * request manager, passing each one's key, requesting user and, for saves, access, value and
 * version to the storage database connection. Each handler turns the database result into a
 * response whose first argument is a success flag. An InvalidOperationException is logged and
 * becomes a failed response; any other exception type is not caught here. Requests are only
 * answered after Setup has registered the handlers.
 */
using Ixdalin.Dralevo.ForensicSearch.Common.Services;
using Ixdalin.Dralevo.ForensicSearch.GenetecPlugin.Common;
using Genetec.Sdk;
using Genetec.Sdk.Workflows;
using Microsoft.Extensions.Logging;

namespace Ixdalin.Dralevo.ForensicSearch.GenetecPlugin.Server.Services;

sealed class GenetecStorageHandler
{
    readonly ILogger logger;
    readonly IEngine engine;
    readonly IStorageDatabaseConnection storageDatabase;

    public GenetecStorageHandler(ILogger<GenetecStorageHandler> logger, IEngine engine, IStorageDatabaseConnection storageDatabase)
    {
        this.logger = logger;
        this.engine = engine;
        this.storageDatabase = storageDatabase;
    }

    /// <summary>
    /// Registers one handler for each request type, using the matching method below.
    /// </summary>
    public void Setup()
    {
        this.engine.RequestManager.AddAsyncRequestHandler<SaveRequest, SaveResponse>(SaveAsync);
        this.engine.RequestManager.AddAsyncRequestHandler<LoadRequest, LoadResponse>(LoadAsync);
        this.engine.RequestManager.AddAsyncRequestHandler<GetKeysRequest, GetKeysResponse>(GetKeysAsync);
        this.engine.RequestManager.AddAsyncRequestHandler<DeleteRequest, DeleteResponse>(DeleteAsync);
    }

    public async Task<SaveResponse> SaveAsync(SaveRequest request, RequestManagerContext context)
    {
        try
        {
            await this.storageDatabase.SaveAsync(request.Key, request.RequestingUser, request.Access, request.Value, request.Version)
                .ConfigureAwait(false);
            // The response echoes the value from the request rather than reading it back from the
            // database.
            return new SaveResponse(true, request.Value);
        }
        catch (InvalidOperationException e)
        {
            this.logger.LogError(e, "Could not save value with {Key}:{RequestingUser}:{Access}", request.Key, request.RequestingUser, request.Access);
            // On failure the response carries no value, so callers should check the flag before
            // using it.
            return new SaveResponse(false, null);
        }
    }

    public async Task<LoadResponse> LoadAsync(LoadRequest request, RequestManagerContext context)
    {
        try
        {
            // LoadAsync on the database returns the stored value and its version as a tuple, and
            // both are passed through unchanged.
            var (value, version) = await this.storageDatabase.LoadAsync(request.Key, request.RequestingUser).ConfigureAwait(false);
            return new LoadResponse(true, value, version);
        }
        catch (InvalidOperationException e)
        {
            this.logger.LogError(e, "Could not load value with {Key}:{RequestingUser}", request.Key, request.RequestingUser);
            return new LoadResponse(false, null, null);
        }
    }

    public async Task<DeleteResponse> DeleteAsync(DeleteRequest request, RequestManagerContext context)
    {
        try
        {
            // The database returns the value that was removed, and the response passes it on to
            // the caller.
            string oldValue = await this.storageDatabase.DeleteAsync(request.Key, request.RequestingUser).ConfigureAwait(false);
            return new DeleteResponse(true, oldValue);
        }
        catch (InvalidOperationException e)
        {
            this.logger.LogError(e, "Could not delete value with {Key}:{RequestingUser}", request.Key, request.RequestingUser);
            return new DeleteResponse(false, null);
        }
    }

    /// <summary>
    /// This handler is private, so it is reached only through the registration in Setup.
    /// </summary>
    async Task<GetKeysResponse> GetKeysAsync(GetKeysRequest request, RequestManagerContext context)
    {
        try
        {
            var keys = await this.storageDatabase.GetKeysAsync(request.RequestingUser).ConfigureAwait(false);
            return new GetKeysResponse(true, keys);
        }
        catch (InvalidOperationException e)
        {
            this.logger.LogError(e, "Could not get keys for {RequestingUser}", request.RequestingUser);
            // On failure the response holds an empty key list rather than null, so callers can
            // still enumerate it.
            return new GetKeysResponse(false, Array.Empty<(Ixdalin.Dralevo.ForensicSearch.Common.Models.StorageKey Key, Ixdalin.Dralevo.ForensicSearch.Common.Models.Access Access)>());
        }
    }
}
