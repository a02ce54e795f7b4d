using Ixdalin.Dralevo.Rtsp.Common.Base;
using Ixdalin.Dralevo.Rtsp.Common.Requests;
using Ixdalin.Dralevo.Rtsp.Common.Responses;
using Ixdalin.Dralevo.Rtsp.Common.Rtsp;

namespace ForensicSearch.Tests.Rtsp;

public class RtspSerializerTests
{
    [Fact]
    public void RequestTextParsesIntoHeaderFieldsAndWritesBackUnchanged()
    {
        const string text = "PLAY rtsp://127.0.0.1:8554/?camera_id=1 RTSP/1.0\r\nCSeq: 4\r\n" +
                            "Range: clock=20240101T120000.500Z-\r\nScale: 2\r\nSession: abc\r\n" +
                            "Transport: RTP/AVP/TCP;unicast;interleaved=0-1\r\n\r\n";

        var request = RtspSerializer.Deserialize<Request>(text);

        Assert.Equal(RtspMethod.PLAY, request.RequestLine.Method);
        Assert.Equal(4u, request.Header.CSeq);
        Assert.Equal(new DateTime(2024, 1, 1, 12, 0, 0, 500), request.Header.Range!.StartUtc);
        Assert.Null(request.Header.Range.EndUtc);
        Assert.Equal(2d, request.Header.Scale);
        Assert.Equal(new Session("abc"), request.Header.Session);
        Assert.Equal(new Transport("RTP/AVP/TCP", "unicast", 0, 1), request.Header.Transport);
        Assert.Equal(text, RtspSerializer.Serialize(request));
    }

    [Fact]
    public void ResponsesWriteStatusLineAndParseBackToTheSameParts()
    {
        var challenge = new DigestWwwAuthenticateResponse("fss", "auth", "n0nce", "0paque");
        Response[] responses =
        [
            new StatusResponse(StatusCode.Unauthorized, 2, wwwAuthenticate: challenge),
            new DescribeResponse(3, new SessionDescription("v=0\ns=LIVE VIEW\n")),
            new SetupResponse(5, new Session("id", TimeSpan.FromSeconds(60)), new Transport("RTP/AVP/TCP", "unicast", 0, 1)),
        ];

        var text = RtspSerializer.Serialize(responses[0]);
        Assert.StartsWith("RTSP/1.0 401 Unauthorized\r\nCSeq: 2\r\n", text);

        foreach (var response in responses)
        {
            var parsed = RtspSerializer.Deserialize<Response>(RtspSerializer.Serialize(response));
            Assert.Equal(response.FirstLine, parsed.FirstLine);
            Assert.Equal(response.Header, parsed.Header);
            Assert.Equal(response.Body, parsed.Body);
        }
    }
}
