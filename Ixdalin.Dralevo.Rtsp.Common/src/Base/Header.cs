using Ixdalin.Dralevo.Rtsp.Common.Attributes;

namespace Ixdalin.Dralevo.Rtsp.Common.Base;

/// <summary>
/// Request- / response-header definitions from RFC 2326 (RTSP)
/// </summary>
public record Header(
    uint CSeq,
    string? Accept = null,
    [property: RtspPropertyName("Accept-Encoding")]
    string? AcceptEncoding = null,
    [property: RtspPropertyName("Accept-Language")]
    string? AcceptLanguage = null,
    string? Allow = null,
    DigestAuthorizationRequest? Authorization = null,
    string? Bandwidth = null,
    string? Blocksize = null,
    [property: RtspPropertyName("Cache-Control")]
    string? CacheControl = null,
    string? Conference = null,
    string? Connection = null,
    [property: RtspPropertyName("Content-Base")]
    string? ContentBase = null,
    [property: RtspPropertyName("Content-Encoding")]
    string? ContentEncoding = null,
    [property: RtspPropertyName("Content-Language")]
    string? ContentLanguage = null,
    [property: RtspPropertyName("Content-Length")]
    int? ContentLength = null,
    [property: RtspPropertyName("Content-Location")]
    string? ContentLocation = null,
    [property: RtspPropertyName("Content-Type")]
    string? ContentType = null,
    string? Date = null,
    string? Expires = null,
    string? From = null,
    [property: RtspPropertyName("If-Modified-Since")]
    string? IfModifiedSince = null,
    [property: RtspPropertyName("Last-Modified")]
    string? LastModified = null,
    [property: RtspPropertyName("Proxy-Authenticate")]
    string? ProxyAuthenticate = null,
    [property: RtspPropertyName("Proxy-Require")]
    string? ProxyRequire = null,
    string? Public = null,
    [property: RtspPropertyName("Range")]
    TimeRange? Range = null,
    string? Referer = null,
    string? Require = null,
    [property: RtspPropertyName("Retry-After")]
    string? RetryAfter = null,
    [property: RtspPropertyName("RTP-Info")]
    string? RtpInfo = null,
    double? Scale = null,
    Session? Session = null,
    string? Server = null,
    double? Speed = null,
    Transport? Transport = null,
    string? Unsupported = null,
    [property: RtspPropertyName("User-Agent")]
    string? UserAgent = null,
    string? Via = null,
    [property: RtspPropertyName("WWW-Authenticate")]
    DigestWwwAuthenticateResponse? WwwAuthenticate = null,
    string? Supported = null,
    bool? Immediate = null,
    [property: RtspPropertyName("Rate-Control")]
    bool? RateControl = null);
