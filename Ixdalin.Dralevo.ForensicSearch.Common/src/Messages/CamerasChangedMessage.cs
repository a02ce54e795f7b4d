using CommunityToolkit.Mvvm.Messaging.Messages;

namespace Ixdalin.Dralevo.ForensicSearch.Common.Messages;

/// <summary>
/// Sent when the camera selection changes so that the event list can be updated
/// </summary>
public class CamerasChangedMessage;
