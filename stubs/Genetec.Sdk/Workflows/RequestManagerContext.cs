// Stand-in of the host SDK (Genetec.Sdk): the context handed to a request handler with each request. The project
// reads none of its members, so it has none.
namespace Genetec.Sdk.Workflows;

public sealed class RequestManagerContext
{
    internal RequestManagerContext()
    {
    }
}
