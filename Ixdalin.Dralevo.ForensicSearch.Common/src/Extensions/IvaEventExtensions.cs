using Ixdalin.Dralevo.ForensicSearch.Common.Models;
using Ixdalin.Dralevo.ForensicSearch.Common.Services;
using Ixdalin.Dralevo.ForensicSearch.Common.ViewModels;
using Microsoft.Extensions.Logging;

namespace Ixdalin.Dralevo.ForensicSearch.Common.Extensions;

/// <summary>
/// IVA event extensions
/// </summary>
public static class IvaEventExtensions
{
    /// <summary>
    /// Create View Model corresponding to event model, with its thumbnail
    /// </summary>
    /// <param name="m">The event model</param>
    /// <param name="cameraService">Camera service the thumbnail is fetched from</param>
    /// <param name="logger">Thumbnail logger instance</param>
    /// <returns>Event view model</returns>
    public static IvaEventViewModel ToViewModel(this IvaEvent m, ICameraService cameraService, ILogger<ThumbnailViewModel> logger)
    {
        ArgumentNullException.ThrowIfNull(m);

        return new IvaEventViewModel(cameraService, m.Camera.ToViewModel(), m.StartTime, m.EndTime, m.Rule.ToViewModel(),
            m.DetectedObject.ToViewModel(), m.Snapshot!, logger);
    }

    /// <summary>
    /// Create event model from an event view model. The view model keeps no snapshot, so the model has none.
    /// </summary>
    /// <param name="vm">The event view model</param>
    /// <returns>Event model</returns>
    public static IvaEvent ToModel(this IvaEventViewModel vm)
    {
        ArgumentNullException.ThrowIfNull(vm);

        return new IvaEvent(vm.Camera.ToModel(), vm.StartTime, vm.EndTime, vm.Rule.ToModel(), vm.DetectedObject.ToModel());
    }
}
