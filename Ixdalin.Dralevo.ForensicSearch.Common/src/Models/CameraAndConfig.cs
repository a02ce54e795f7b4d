namespace Ixdalin.Dralevo.ForensicSearch.Common.Models;

/// <summary>
/// A pair composed from camera and its config.
/// </summary>
public class CameraAndConfig
{
    /// <summary>
    /// Creates the instance of <see cref="CameraAndConfig"/> class.
    /// </summary>
    public CameraAndConfig(Camera camera, CameraConfig config)
    {
        Camera = camera;
        // Camera is fixed at construction; only Config can be replaced later, so a pair always
        // keeps its camera.
        Config = config;
    }

    /// <summary>
    /// Gets the camera.
    /// </summary>
    public Camera Camera { get; }

    /// <summary>
    /// Gets and sets the config.
    /// </summary>
    public CameraConfig Config { get; set; }

    /// <summary>
    /// Deconstructs the pair into its camera and config.
    /// </summary>
    public void Deconstruct(out Camera camera, out CameraConfig config)
    {
        camera = Camera;
        config = Config;
    }
}
