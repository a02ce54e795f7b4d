using Ixdalin.Dralevo.ForensicSearch.Common.Models;
using Ixdalin.Dralevo.ForensicSearch.Common.Services;
using Ixdalin.Dralevo.ForensicSearch.Common.ViewModels;
using Microsoft.Extensions.Logging;

namespace Ixdalin.Dralevo.ForensicSearch.Common.Extensions;

/// <summary>
/// Container extensions
/// </summary>
public static class ContainerExtensions
{
    /// <summary>
    /// Add the cameras of a container and of all containers below it, by id. A camera listed twice
    /// is kept once.
    /// </summary>
    /// <param name="container">Container to collect from</param>
    /// <param name="cameras">Dictionary to add to</param>
    public static void CollectCameras(this Container container, Dictionary<Guid, Camera> cameras)
    {
        ArgumentNullException.ThrowIfNull(container);
        ArgumentNullException.ThrowIfNull(cameras);

        foreach (Container child in container.Containers)
        {
            child.CollectCameras(cameras);
        }

        foreach (Camera camera in container.Cameras)
        {
            cameras.TryAdd(camera.Id, camera);
        }
    }

    /// <summary>
    /// Create the tree item of a container, with its sub-containers and then its cameras as children.
    /// Camera items get a thumbnail of the camera.
    /// </summary>
    /// <param name="container">Container to convert</param>
    /// <param name="cameraService">Camera service the thumbnails are fetched from</param>
    /// <param name="logger">Thumbnail logger instance</param>
    /// <returns>Tree item view model</returns>
    public static TreeItemViewModel ToTreeItemViewModel(this Container container, ICameraService cameraService,
        ILogger<ThumbnailViewModel> logger)
    {
        ArgumentNullException.ThrowIfNull(container);

        return ToTreeItemViewModel(container, null,
            camera => new ThumbnailViewModel(cameraService, camera, DateTime.UtcNow, true, null, null, logger));
    }

    /// <summary>
    /// Create the tree item of a container, with its sub-containers and then its cameras as children
    /// </summary>
    /// <param name="container">Container to convert</param>
    /// <returns>Tree item view model</returns>
    public static TreeItemViewModel ToTreeItemViewModel(this Container container)
    {
        ArgumentNullException.ThrowIfNull(container);

        return ToTreeItemViewModel(container, null, _ => null);
    }

    private static TreeItemViewModel ToTreeItemViewModel(Container container, TreeItemViewModel? parent,
        Func<Camera, ThumbnailViewModel?> createThumbnail)
    {
        TreeItemViewModel item = new(Guid.Empty, container.Name, container.Type.ToString(), parent);

        foreach (Container child in container.Containers)
        {
            item.Children.Add(ToTreeItemViewModel(child, item, createThumbnail));
        }

        foreach (Camera camera in container.Cameras)
        {
            item.Children.Add(new TreeItemViewModel(camera.Id, camera.Name, camera.IsPtz == true ? "Ptz" : "NonPtz", item,
                createThumbnail(camera)));
        }

        return item;
    }
}
