/*
 * Carries the parameters of a client's Digest Authorization header as an immutable record.
 */
namespace Ixdalin.Dralevo.Rtsp.Common.Base;


public record DigestAuthorizationRequest(string Username, string Realm, string Nonce, string Uri,
    string QualityOfProtection, uint NonceCount, string ClientNonce, string Response, string Opaque);
