/*
 * Maps request paths to registered RTSP applications and asks the chosen one to open a session.
 * Paths get a leading slash both when registered and when looked up, so the two forms compare
 * alike.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using Ixdalin.Dralevo.Rtsp.Common;

namespace Ixdalin.Dralevo.RtspMetadataServer
{
    public class Dispatcher
    {
        readonly Dictionary<string, IRtspApp> m_rtspApps = new Dictionary<string, IRtspApp>();

        internal Dispatcher()
        {
            // nop
        }

        public void RegisterRtspApp(string path, IRtspApp app)
        {
            // Dictionary.Add throws on a duplicate key, so registering "a" and then "/a" fails.
            m_rtspApps.Add(EnsureLeadingSlash(path), app);
        }

        internal IRtspSession CreateSession(Uri uri, TcpSink tcpSink, IPEndPoint localEndPoint,
            IPEndPoint remoteEndPoint, IEnumerable<NetworkCredential> credentials)
        {
            // With keys "/live" and "/live/cam", the path "/live/cam/1" picks "/live/cam". The
            // path "/lively" matches neither, because the character after "/live" is not a slash.
            // When nothing matches, the result is null.
            var path = EnsureLeadingSlash(uri.AbsolutePath);
            // Keys are matched when the requested path equals them or lies under them; the
            // longest matching key wins.
            return m_rtspApps.Where(r => path.StartsWith(r.Key, StringComparison.Ordinal) &&
                (path.Length == r.Key.Length || r.Key[r.Key.Length - 1] == '/' || path[r.Key.Length] == '/')).
                OrderByDescending(r => r.Key.Length).
                Select(r => r.Value).FirstOrDefault()?.CreateSession(uri, tcpSink, tcpSink,
                localEndPoint, remoteEndPoint, credentials);
        }

        static string EnsureLeadingSlash(string s)
        {
            if (string.IsNullOrWhiteSpace(s))
            {
                return "/";
            }
            return s[0] == '/' ? s : '/' + s;
        }
    }
}
