using Ixdalin.Dralevo.ForensicSearch.Common.Models;
using CommunityToolkit.Mvvm.Messaging.Messages;

namespace Ixdalin.Dralevo.ForensicSearch.Common.Messages;

/// <summary>
/// Sent when selected event has changed so that the media player can start playing the event
/// </summary>
/// <param name="value">Value that represents selected event</param>
public class SelectedEventChangedMessage(IvaEvent value) : ValueChangedMessage<IvaEvent>(value);
