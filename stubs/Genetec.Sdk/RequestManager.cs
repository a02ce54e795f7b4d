// Stand-in of the host SDK (Genetec.Sdk): the request manager of an engine. The plug-in registers a handler per
// request type; a client sends a request to the role and gets the handler's answer back.
using Genetec.Sdk.Workflows;

namespace Genetec.Sdk;

public sealed class RequestManager
{
    private readonly Engine engine;
    private readonly Dictionary<Type, (Type ResponseType, Func<object?, RequestManagerContext, Task<object?>> Handler)> handlers = [];

    internal RequestManager(Engine engine)
    {
        this.engine = engine;
    }

    /// <summary>
    /// Answers requests of type <typeparamref name="TRequest"/> sent to this engine's role with the handler; a later
    /// registration for the same request type replaces the earlier one.
    /// </summary>
    public void AddAsyncRequestHandler<TRequest, TResponse>(Func<TRequest, RequestManagerContext, Task<TResponse>> handler)
    {
        ArgumentNullException.ThrowIfNull(handler);
        lock (this.handlers)
        {
            this.handlers[typeof(TRequest)] = (typeof(TResponse), async (request, context) => await handler((TRequest)request!, context).ConfigureAwait(false));
        }
    }

    /// <summary>
    /// Sends the request to the role <paramref name="recipient"/> and returns the answer of the handler that role
    /// registered for <typeparamref name="TRequest"/>. Fails when no such role or handler exists, or when the handler
    /// answers with another type than <typeparamref name="TResponse"/>.
    /// </summary>
    public Task<TResponse> SendRequestAsync<TRequest, TResponse>(Guid recipient, TRequest request) =>
        this.engine.System.SendRequestAsync<TRequest, TResponse>(recipient, request);

    internal async Task<object?> HandleAsync(Type requestType, Type responseType, object? request)
    {
        (Type ResponseType, Func<object?, RequestManagerContext, Task<object?>> Handler) entry;
        lock (this.handlers)
        {
            if (!this.handlers.TryGetValue(requestType, out entry))
            {
                throw new InvalidOperationException($"The role {this.engine.RoleGuid} has no handler for {requestType.FullName}");
            }
        }

        if (!responseType.IsAssignableFrom(entry.ResponseType))
        {
            throw new InvalidOperationException($"The role answers {requestType.FullName} with {entry.ResponseType.FullName}, not {responseType.FullName}");
        }

        // The handler runs away from the sender's thread, as it would in the role's process.
        return await Task.Run(() => entry.Handler(request, new RequestManagerContext())).ConfigureAwait(false);
    }
}
