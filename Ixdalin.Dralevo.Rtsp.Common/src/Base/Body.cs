/*
 * Bodies carry their text, MIME type and length; both subtypes fix the type and use
 * Content.Length, a character count.
 */
namespace Ixdalin.Dralevo.Rtsp.Common.Base
{
    public abstract record Body(string Content, string ContentType, int ContentLength);

    public record SessionDescription(string Content) : Body(Content, "application/sdp", Content.Length);

    public record ParameterSetter(string Content) : Body(Content, "text/parameters", Content.Length);
}
