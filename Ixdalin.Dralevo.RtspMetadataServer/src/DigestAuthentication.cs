/*
 * Checks RTSP requests against Digest authentication built on MD5. The constructor fixes one
 * challenge (realm, nonce, opaque), which is exposed through Response. Check compares each
 * request's Authorization header with that challenge, looks up the user's password, recomputes the
 * expected digest through CalcResponse and accepts only an exact match. After a success, later
 * requests must carry a higher nonce count and a different client nonce.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Net;
using System.Security.Cryptography;
using System.Text;
using Ixdalin.Dralevo.Rtsp.Common.Base;
using Ixdalin.Dralevo.Rtsp.Common.Requests;
using Ixdalin.Dralevo.RtspMetadataServer.Random;

namespace Ixdalin.Dralevo.RtspMetadataServer
{
    public class DigestAuthentication
    {
        #region Public Methods

        public DigestAuthentication(IEnumerable<NetworkCredential> credentials, string realm)
        {
            m_credentials = credentials;
            // Nonce and opaque are generated once per instance, so every client is given the same
            // challenge for the life of this object.
            var nonce = RandomHelper.GetHexString(34);
            var opaque = RandomHelper.GetHexString(32);
            Response = new DigestWwwAuthenticateResponse(realm, "auth,auth-int", nonce, opaque);
        }

        public bool Check(Request request)
        {
            if (request == null)
            {
                throw new ArgumentNullException(nameof(request));
            }
            var auth = request.Header.Authorization;
            if (auth == null)
            {
                return false;
            }

            // Check client response
            if (auth.Nonce != Response.Nonce || auth.QualityOfProtection != "auth" ||
                auth.Realm != Response.Realm || auth.Opaque != Response.Opaque ||
                auth.ClientNonce == m_previousClientNonce || auth.NonceCount <= m_nonceCount)
            {
                // Only qop "auth" passes here, though the challenge offers "auth,auth-int". The
                // nonce count must also exceed the last accepted one: after count 3 is accepted, 3
                // fails and 4 passes.
                return false;
            }
            // SingleOrDefault throws if two credentials share the user name; if none matches, the
            // request is refused.
            var credential = m_credentials.SingleOrDefault(c => c.UserName == auth.Username);
            if (credential == null)
            {
                return false;
            }
            var response = CalcResponse(m_md5, auth.Username, auth.Realm,
                credential.Password, request.RequestLine.Method, auth.Uri,
                auth.Nonce, auth.NonceCount, auth.ClientNonce, auth.QualityOfProtection);
            if (auth.Response != response)
            {
                return false;
            }
            // State advances only after the digest matches, so failed attempts leave the count and
            // client nonce unchanged.
            m_nonceCount = auth.NonceCount;
            m_previousClientNonce = auth.ClientNonce;
            return true;
        }

        public DigestWwwAuthenticateResponse Response { get; }

        #endregion

        #region Private Methods

        static string CalcHash(MD5 md5, string data)
        {
            var bytes = md5.ComputeHash(Encoding.UTF8.GetBytes(data));
            var result = new StringBuilder();
            for (var i = 0; i < bytes.Length; i++)
            {
                // Each byte becomes two lower-case hex digits, so the 16-byte MD5 hash yields 32
                // characters.
                result.Append(bytes[i].ToString("x2", CultureInfo.InvariantCulture));
            }
            return result.ToString();
        }

        public static string CalcResponse(MD5 md5, string username, string realm,
            string password, RtspMethod method, string uri, string nonce,
            uint nc, string cnonce, string qop)
        {
            if (md5 == null)
            {
                throw new ArgumentNullException(nameof(md5));
            }
            // The method enum is inserted through its default string form in the method:uri input.
            var ha1 = CalcHash(md5, $"{username}:{realm}:{password}");
            var ha2 = CalcHash(md5, $"{method}:{uri}");
            // The count is formatted as eight zero-padded lower-case hexadecimal digits, so 1 becomes
            // "00000001" and 255 becomes "000000ff". This is the form a client uses when it
            // formats the count as hexadecimal.
            return CalcHash(md5, $"{ha1}:{nonce}:{nc:x8}:{cnonce}:{qop}:{ha2}");
        }

        #endregion

        #region Private members

        readonly MD5 m_md5 = MD5.Create();

        readonly IEnumerable<NetworkCredential> m_credentials;

        uint m_nonceCount;

        string m_previousClientNonce = string.Empty;

        #endregion
    }   
}
