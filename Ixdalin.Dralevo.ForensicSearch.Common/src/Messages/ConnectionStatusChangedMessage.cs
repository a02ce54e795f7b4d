using Ixdalin.Dralevo.ForensicSearch.Common.Models;
using CommunityToolkit.Mvvm.Messaging.Messages;

namespace Ixdalin.Dralevo.ForensicSearch.Common.Messages;

/// <summary>
/// Sent when a connection status changed
/// </summary>
/// <param name="value">Connection status</param>
public class ConnectionStatusChangedMessage(ConnectionData value) : ValueChangedMessage<ConnectionData>(value);
