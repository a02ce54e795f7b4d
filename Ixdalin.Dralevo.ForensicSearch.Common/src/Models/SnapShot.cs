using System.Text.Json.Serialization;

namespace Ixdalin.Dralevo.ForensicSearch.Common.Models;

/// <summary>
/// Snapshot of an IVA event
/// </summary>
[Serializable]
public record SnapShot
{
    public DateTime Timestamp { get; init; }

    public byte[] Data { get; init; }

    /// <param name="timestamp"></param>
    /// <param name="data"></param>
    [JsonConstructor]
    public SnapShot(DateTime timestamp, byte[] data)
    {
        // Timestamp is stored as given. A null Data throws, including during deserialization
        // through this constructor.
        Timestamp = timestamp;
        Data = data
            ?? throw new ArgumentNullException(nameof(data));
    }
}
