using Genetec.Sdk.Media.Video;

namespace Ixdalin.Dralevo.ForensicSearch.GenetecPlugin.Server;

/// <summary>
/// Formats of the archived frames the role reads.
/// </summary>
internal static class MimeTypes
{
    /// <summary>VCD metadata (application/vcd), which the archive keeps as metadata frames.</summary>
    public const EncodingType ApplicationVcd = EncodingType.MetaDataOnvif;
}
