/*
 * Holds the realm, qop, nonce and opaque values of a Digest challenge.
 */
namespace Ixdalin.Dralevo.Rtsp.Common.Base;


public record DigestWwwAuthenticateResponse(string Realm, string QualityOfProtection, string Nonce, string Opaque);
