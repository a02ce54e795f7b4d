// Stand-in of the host SDK (Genetec.Sdk): the event types a plug-in can subscribe to (only those the project names).
namespace Genetec.Sdk.Enums;

public enum EventType
{
    ServerStarted,
}
