namespace Ixdalin.Dralevo.ForensicSearch.Common.ViewModels;

using System;
using System.Collections.Generic;

using CommunityToolkit.Mvvm.ComponentModel;

/// <summary>
/// A camera with its id, name and type
/// </summary>
public class CameraViewModel : ObservableObject
{
    /// <summary>
    /// Constructs a new instance of the <see cref="CameraViewModel"/> class.
    /// </summary>
    /// <param name="id">The id of the camera</param>
    /// <param name="name">The name of the camera</param>
    /// <param name="type">The type of the camera</param>
    public CameraViewModel(Guid id, string name, string type)
    {
        Id = id;
        Name = name;
        Type = type;
    }

    /// <summary>
    /// The id of the camera
    /// </summary>
    public Guid Id { get; }

    /// <summary>
    /// The name of the camera
    /// </summary>
    public string Name { get; }

    /// <summary>
    /// The type of the camera
    /// </summary>
    public string Type { get; }

    /// <inheritdoc />
    public override bool Equals(object? obj)
    {
        // Two cameras are equal only when id, name and type all match, so the same id with a
        // renamed camera counts as different.
        if (obj is CameraViewModel other)
            return Id.Equals(other.Id) && Name == other.Name && Type == other.Type;
        return false;
    }

    /// <inheritdoc />
    public override int GetHashCode()
    {
        // Combines the same three fields that Equals compares, so equal instances hash alike.
        // Overflow is allowed to wrap on purpose; a null Name or Type hashes to 0 through the
        // default comparer rather than throwing.
        unchecked
        {
            var hashCode = -678952093;
            hashCode = hashCode * -1521134295 + Id.GetHashCode();
            hashCode = hashCode * -1521134295 + EqualityComparer<string>.Default.GetHashCode(Name);
            hashCode = hashCode * -1521134295 + EqualityComparer<string>.Default.GetHashCode(Type);
            return hashCode;
        }
    }
}
