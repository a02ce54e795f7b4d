using CommunityToolkit.Mvvm.Messaging.Messages;

namespace Ixdalin.Dralevo.ForensicSearch.Common.Messages;

/// <summary>
/// Sent when IVA search process started or ended
/// </summary>
/// <param name="value">Value that indicates whether search is ongoing (<c>true</c>) or not (<c>false</c>)</param>
public class IvaSearchOngoingMessage(bool value) : ValueChangedMessage<bool>(value);
