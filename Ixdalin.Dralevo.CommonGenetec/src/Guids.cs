namespace Ixdalin.Dralevo.CommonGenetec;

/// <summary>
/// Holds the fixed server identifier of the plugin; changing it makes the platform treat the plugin
/// as a different one.
/// </summary>
public static class Guids
{
    /// <summary>
    ///     The GUID of the camera communication server plugin.
    /// </summary>
    public static readonly Guid CameraCommunicationServerPlugin =
        new("93cb8472-0f84-4e08-91da-f60dda628133");

    /// <summary>
    ///     The media type of a camera's metadata stream that carries Ixdalin VCD metadata.
    /// </summary>
    public static readonly Guid VcdMetadataGuid =
        new("cf640c0f-7b5b-4207-bd47-d219a634619c");
}
