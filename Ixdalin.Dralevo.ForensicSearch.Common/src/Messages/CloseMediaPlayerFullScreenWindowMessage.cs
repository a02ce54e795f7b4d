using CommunityToolkit.Mvvm.Messaging.Messages;

namespace Ixdalin.Dralevo.ForensicSearch.Common.Messages;

/// <summary>
/// Sent when media player full screen window should close
/// </summary>
public class CloseMediaPlayerFullScreenWindowMessage;
