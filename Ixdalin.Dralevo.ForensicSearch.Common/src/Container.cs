using Ixdalin.Dralevo.ForensicSearch.Common.Models;

namespace Ixdalin.Dralevo.ForensicSearch.Common
{
    /// <summary>
    /// A node of the camera tree the camera service returns: a system or folder with its
    /// sub-containers and cameras. Declared in this namespace rather than in Models because the
    /// view models that use it also import System.ComponentModel, whose Container would clash.
    /// </summary>
    /// <param name="Name">The container's name.</param>
    /// <param name="Type">What the container stands for.</param>
    /// <param name="Containers">The containers directly below this one.</param>
    /// <param name="Cameras">The cameras directly below this one.</param>
    public record Container(string Name, ContainerType Type, IEnumerable<Container> Containers, IEnumerable<Camera> Cameras);

    /// <summary>
    /// What a <see cref="Container"/> stands for.
    /// </summary>
    public enum ContainerType
    {
        /// <summary>A grouping of cameras, such as an area or a folder.</summary>
        Folder,

        /// <summary>A video-management system; the plugin role is installed per system.</summary>
        System,
    }
}
