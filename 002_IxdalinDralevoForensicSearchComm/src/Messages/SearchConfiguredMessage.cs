using Ixdalin.Dralevo.ForensicSearch.Common.Models;
using CommunityToolkit.Mvvm.Messaging.Messages;

namespace Ixdalin.Dralevo.ForensicSearch.Common.Messages;

/// <summary>
/// Sent when the search configuration changed
/// </summary>
/// <param name="value">The search ready to run, or null when the configuration is incomplete</param>
public class SearchConfiguredMessage(QueryData? value) : ValueChangedMessage<QueryData?>(value);
