using System.Net;
using System.Security.Cryptography;
using System.Text;
using Ixdalin.Dralevo.Rtsp.Common.Base;
using Ixdalin.Dralevo.Rtsp.Common.Requests;
using Ixdalin.Dralevo.RtspMetadataServer;

namespace ForensicSearch.Tests.Rtsp;

public class DigestAuthenticationTests
{
    private static string Md5(string s) => Convert.ToHexStringLower(MD5.HashData(Encoding.UTF8.GetBytes(s)));

    /// <summary>A DESCRIBE answering the challenge as RFC 2617 says (qop=auth).</summary>
    private static Request Describe(DigestWwwAuthenticateResponse challenge, string password, uint nc)
    {
        const string uri = "rtsp://127.0.0.1:8554/";
        var ha1 = Md5($"fss:{challenge.Realm}:{password}");
        var ha2 = Md5($"DESCRIBE:{uri}");
        var response = Md5($"{ha1}:{challenge.Nonce}:{nc:00000000}:cnonce{nc}:auth:{ha2}");
        var authorization = new DigestAuthorizationRequest("fss", challenge.Realm, challenge.Nonce, uri, "auth", nc,
            $"cnonce{nc}", response, challenge.Opaque);
        return new Request(new RequestLine(RtspMethod.DESCRIBE, new Uri(uri), RtspVersion.RTSP10),
            new Header(nc, Authorization: authorization), null);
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
    }
}
