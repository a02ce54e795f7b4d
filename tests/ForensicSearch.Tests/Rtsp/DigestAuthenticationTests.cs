using System.Net;
using ForensicSearch.Tests.Server;
using Ixdalin.Dralevo.Rtsp.Common.Base;
using Ixdalin.Dralevo.Rtsp.Common.Requests;
using Ixdalin.Dralevo.Rtsp.Common.Rtsp;
using Ixdalin.Dralevo.RtspMetadataServer;

namespace ForensicSearch.Tests.Rtsp;

public class DigestAuthenticationTests
{
    /// <summary>A DESCRIBE answering the challenge as RFC 2617 says (qop=auth).</summary>
    private static Request Describe(DigestWwwAuthenticateResponse challenge, string password, uint nc)
    {
        var uri = new Uri("rtsp://127.0.0.1:8554/");
        var authorization = RtspTestClient.Digest(new NetworkCredential("fss", password), challenge, RtspMethod.DESCRIBE, uri, nc);
        return new Request(new RequestLine(RtspMethod.DESCRIBE, uri, RtspVersion.RTSP10), new Header(nc, Authorization: authorization), null);
    }

    [Fact]
    public void AcceptsTheRightPasswordOnceAndRefusesAWrongOne()
    {
        var auth = new DigestAuthentication([new NetworkCredential("fss", "secret")], "fss");

        Assert.False(auth.Check(Describe(auth.Response, "wrong", 1)));
        Assert.True(auth.Check(Describe(auth.Response, "secret", 1)));
        // The same nonce count again is a replay.
        Assert.False(auth.Check(Describe(auth.Response, "secret", 1)));
        Assert.True(auth.Check(Describe(auth.Response, "secret", 2)));
        // The count is hexadecimal on the wire and in the hash: the tenth answer reads "0000000a".
        var text = RtspSerializer.Serialize(Describe(auth.Response, "secret", 10));
        Assert.Contains("nc=\"0000000a\"", text);
        Assert.True(auth.Check(RtspSerializer.Deserialize<Request>(text)));
    }
}
