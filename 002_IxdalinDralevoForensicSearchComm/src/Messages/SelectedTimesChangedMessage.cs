using CommunityToolkit.Mvvm.Messaging.Messages;

namespace Ixdalin.Dralevo.ForensicSearch.Common.Messages;

/// <summary>
/// Sent when the selected time range changed
/// </summary>
/// <param name="value">Start and end time in UTC, or null when no valid range is selected</param>
public class SelectedTimesChangedMessage((DateTime StartTimeUtc, DateTime EndTimeUtc)? value)
    : ValueChangedMessage<(DateTime StartTimeUtc, DateTime EndTimeUtc)?>(value);
