using Ixdalin.Dralevo.ForensicSearch.Common.Extensions;
using CommunityToolkit.Mvvm.ComponentModel;

namespace Ixdalin.Dralevo.ForensicSearch.Common.ViewModels;

/// <summary>
/// Viewmodel for an camera from Milestone, used in the camera selection page.
/// </summary>
public class CameraViewModel : ObservableObject
{
    /// <summary>
    /// Initializes a new instance of the <see cref="CameraViewModel"/> class.
    /// </summary>
    /// <param name="id">The camera's id.</param>
    /// <param name="name">The camera's name.</param>
    /// <param name="type">The camera's type.</param>
    public CameraViewModel(Guid id, string name, string type)
    {
        this.Id = id;
        this.Name = name;
        this.Type = type;
    }

    /// <summary>
    /// Gets the unique id of this camera.
    /// </summary>
    public Guid Id { get; }

    /// <summary>
    /// Gets the name of the camera.
    /// </summary>
    public string Name { get; }

    /// <summary>
    /// Gets the type of the camera.
    /// </summary>
    public string Type { get; }

    /// <inheritdoc/>
    public override bool Equals(object? obj) => obj is CameraViewModel other && this.Id.Equals(other.Id) && this.Name == other.Name && this.Type == other.Type;

    /// <inheritdoc/>
    public override int GetHashCode()
    {
        // Combines the same three fields that Equals compares, so equal instances hash alike. The
        // int arithmetic wraps on overflow.
        int hashCode = -678952093;
        hashCode = (hashCode * -1521134295) + this.Id.GetHashCode();
        // The default string comparer hashes null to 0, so a null Name or Type does not throw.
        hashCode = (hashCode * -1521134295) + EqualityComparer<string>.Default.GetHashCode(this.Name);
        hashCode = (hashCode * -1521134295) + EqualityComparer<string>.Default.GetHashCode(this.Type);
        return hashCode;
    }
}
