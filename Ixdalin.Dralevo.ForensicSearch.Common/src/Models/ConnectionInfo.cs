namespace Ixdalin.Dralevo.ForensicSearch.Common.Models;

/// <summary>
/// Class for passing internal info required for showing in Settings noped dialog.
/// </summary>
public record ConnectionInfo
{
    /// <param name="Name">Name of connection.</param>
    public ConnectionInfo(string Name)
    {
        // IsConnected starts false. Record equality includes IsConnected, so two infos with the
        // same name differ once their states differ.
        this.Name = Name;
    }

    /// <summary>
    /// Gets the Name of connection.
    /// </summary>
    public string Name { get; init; }

    /// <summary>
    /// Gets and sets the IsConnected to connection.
    /// </summary>
    public bool IsConnected { get; set; }

    /// <summary>
    /// Deconstructs the connection into its name.
    /// </summary>
    /// <param name="Name">Name of connection.</param>
    public void Deconstruct(out string Name)
    {
        Name = this.Name;
    }
}
