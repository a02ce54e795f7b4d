using CommunityToolkit.Mvvm.Messaging.Messages;

namespace Ixdalin.Dralevo.ForensicSearch.Common.Messages;

/// <summary>
/// Sent when login changed
/// </summary>
/// <param name="connectionId">Connection identifier</param>
/// <param name="state">State (Login/Logout/Change)</param>
/// <param name="userName">User name</param>
public class LoginChangedMessage(Guid connectionId, State state, string userName)
{
    /// <summary>
    /// Holds three read-only values instead of deriving from ValueChangedMessage; ActionName holds
    /// the state argument.
    /// </summary>
    public Guid ConnectionId { get; } = connectionId;

    public State ActionName { get; } = state;

    public string UserName { get; } = userName;
}
