using Ixdalin.Dralevo.ForensicSearch.Common.Models;
using CommunityToolkit.Mvvm.Messaging.Messages;

namespace Ixdalin.Dralevo.ForensicSearch.Common.Messages;

/// <summary>
/// Sent when the selection of cameras changed
/// </summary>
/// <param name="value">Selected cameras; empty when the selection is not valid</param>
public class SelectedCamerasChangedMessage(List<Camera> value) : ValueChangedMessage<List<Camera>>(value);
