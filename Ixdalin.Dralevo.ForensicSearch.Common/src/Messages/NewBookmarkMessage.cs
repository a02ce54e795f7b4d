using Ixdalin.Dralevo.ForensicSearch.Common.Models;
using CommunityToolkit.Mvvm.Messaging.Messages;

namespace Ixdalin.Dralevo.ForensicSearch.Common.Messages;

/// <summary>
/// Sent when a new bookmark should be created
/// </summary>
/// <param name="value">New bookmark</param>
public class NewBookmarkMessage(Bookmark value) : ValueChangedMessage<Bookmark>(value);
