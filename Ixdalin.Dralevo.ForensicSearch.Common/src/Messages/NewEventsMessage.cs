using Ixdalin.Dralevo.ForensicSearch.Common.Models;
using CommunityToolkit.Mvvm.Messaging.Messages;

namespace Ixdalin.Dralevo.ForensicSearch.Common.Messages;

/// <summary>
/// Sent when new events were fetched
/// </summary>
/// <param name="value">New events</param>
public class NewEventsMessage(IEnumerable<IvaEvent> value) : ValueChangedMessage<IEnumerable<IvaEvent>>(value);
