namespace Ixdalin.Dralevo.ForensicSearch.Common.Models;

/// <summary>
/// Query data sent to the server; every query names the cameras it covers.
/// </summary>
public interface IQueryData
{
    /// <summary>
    /// Gets the cameras to be queried.
    /// </summary>
    ICollection<Camera> Cameras { get; }
}
