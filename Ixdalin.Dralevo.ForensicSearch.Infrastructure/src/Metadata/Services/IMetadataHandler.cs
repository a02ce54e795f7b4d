using Ixdalin.Dralevo.ForensicSearch.Common.Models;

namespace Ixdalin.Dralevo.ForensicSearch.Infrastructure.Metadata.Services;

/// <summary>Turns recorded metadata frames into stored observations.</summary>
public interface IMetadataHandler
{
    /// <summary>Reads the objects of one frame of the camera's VCD metadata and stores them as observations.</summary>
    /// <param name="camera">The camera the frame was recorded from.</param>
    /// <param name="frameTime">The time of the frame (UTC).</param>
    /// <param name="data">The frame's bytes.</param>
    void ExtractAndStoreMetadata(Camera camera, DateTime frameTime, ArraySegment<byte> data);
}
