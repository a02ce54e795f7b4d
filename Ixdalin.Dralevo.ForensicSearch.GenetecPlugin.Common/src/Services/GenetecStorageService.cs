/*
 * Each operation sends one typed request to the first role the engine reports and turns the
 * response into a StorageResult. Values are stored as JSON strings, so the content of a reply is
 * read back into TValue only when it succeeded and carries content; otherwise the result is a
 * failure with a default value.
 */
using System.Text.Json;
using Genetec.Sdk;
using Ixdalin.Dralevo.ForensicSearch.Common.Models;
using Ixdalin.Dralevo.ForensicSearch.Common.Services;

namespace Ixdalin.Dralevo.ForensicSearch.GenetecPlugin.Common.Services;

/// <summary>
/// Saved values in the role's database, through the Save, Load, GetKeys and Delete requests to the role. Values travel
/// as JSON, saved with this client's communication version.
/// </summary>
public sealed class GenetecStorageService(IEngine engine) : IStorageService
{
    /// <inheritdoc />
    public async Task<StorageResult<TValue>> SaveAsync<TValue>(StorageKey key, string requestingUser, Access access, TValue value)
    {
        var response = await this.SendAsync<SaveRequest, SaveResponse>(
            new SaveRequest(key, requestingUser, access, JsonSerializer.Serialize(value), Constants.ServerClientCommunicationVersion)).ConfigureAwait(false);
        // The content of the role's reply, not the value sent, becomes the result.
        return Result<TValue>(response.Success, response.Content);
    }

    /// <inheritdoc />
    public async Task<StorageResult<TValue>> LoadAsync<TValue>(StorageKey key, string requestingUser)
    {
        var response = await this.SendAsync<LoadRequest, LoadResponse>(new LoadRequest(key, requestingUser)).ConfigureAwait(false);
        return Result<TValue>(response.Success, response.Content);
    }

    /// <inheritdoc />
    public async Task<StorageResult<IEnumerable<(StorageKey Key, Access Access)>>> GetKeysAsync(string requestingUser)
    {
        var response = await this.SendAsync<GetKeysRequest, GetKeysResponse>(new GetKeysRequest(requestingUser)).ConfigureAwait(false);
        // Missing keys in a reply become an empty list rather than null.
        return new(response.Success, response.Keys ?? []);
    }

    /// <inheritdoc />
    public async Task<StorageResult<TValue>> DeleteAsync<TValue>(StorageKey key, string requestingUser)
    {
        var response = await this.SendAsync<DeleteRequest, DeleteResponse>(new DeleteRequest(key, requestingUser)).ConfigureAwait(false);
        return Result<TValue>(response.Success, response.Content);
    }

    /// <summary>
    /// A success flag with null content still counts as a failure here.
    /// </summary>
    private static StorageResult<TValue> Result<TValue>(bool success, string? content) =>
        success && content is not null ? new(true, JsonSerializer.Deserialize<TValue>(content)!) : new(false, default!);

    /// <summary>
    /// First throws if the system has no role of this kind, before any request is sent.
    /// </summary>
    private Task<TResponse> SendAsync<TRequest, TResponse>(TRequest request) =>
        engine.RequestManager.SendRequestAsync<TRequest, TResponse>(GenetecTools.GetServerPluginRoles(engine).First().Guid, request);
}
