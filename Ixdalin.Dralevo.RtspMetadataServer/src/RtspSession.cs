/*
 * Handles the RTSP control requests of one client. HandleRequest first checks digest credentials,
 * then dispatches by method to a handler that validates headers and replies through RtspSink. A
 * SETUP without a Session header opens the session: it connects PacketSource to RtpSink on the
 * requested interleaved channel, creates a random Id and moves from Init to Ready. PLAY seeks the
 * source and moves to Playing. TEARDOWN, the one-shot timer or Dispose all call Close, which
 * disconnects the source and returns the session to Init.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Security.Authentication;
using System.Text;
using System.Timers;
using Ixdalin.Dralevo.Rtsp.Common;
using Ixdalin.Dralevo.Rtsp.Common.Base;
using Ixdalin.Dralevo.Rtsp.Common.Requests;
using Ixdalin.Dralevo.Rtsp.Common.Responses;
using Ixdalin.Dralevo.RtspMetadataServer.Random;
using Microsoft.Extensions.Logging;
using Timer = System.Timers.Timer;

namespace Ixdalin.Dralevo.RtspMetadataServer
{
    /// <summary>
    /// One RTSP control session per client. It moves through Init, Ready and Playing, closes itself
    /// after Info.Timeout with no PLAY or SET_PARAMETER, and checks digest credentials on every
    /// request when any are configured.
    /// </summary>
    public sealed class RtspSession : IRtspSession, IDisposable
    {
        /// <summary>
        /// This is how long the calling thread blocks after a repeated failed authentication before
        /// the exception is thrown.
        /// </summary>
        private static readonly TimeSpan AuthTimeout = TimeSpan.FromSeconds(5);
        /// <summary>
        /// The length of the random session Id string passed to RandomHelper.GetString.
        /// </summary>
        private const ushort SESSION_ID_LEN = 22;
        
        private readonly ILogger<RtspSession>? m_logger;
        private readonly Timer m_timer;
        private readonly DigestAuthentication m_auth;

        /// <summary>
        /// Cleared on the first failed check and never set again, so a session sends the
        /// Unauthorized challenge at most once.
        /// </summary>
        private bool m_firstAuth = true;

        public RtspSession(
            IPacketSource packetSource,
            IRtspSink rtspSink,
            IInterleavedRtpSink rtpSink,
            RtspSessionInfo sessionInfo,
            IEnumerable<NetworkCredential> credentials,
            ILogger<RtspSession>? logger = null)
        {
            PacketSource = packetSource ?? throw new ArgumentNullException(nameof(packetSource));
            RtspSink = rtspSink ?? throw new ArgumentNullException(nameof(rtspSink));
            RtpSink = rtpSink ?? throw new ArgumentNullException(nameof(rtpSink));
            Info = sessionInfo ?? throw new ArgumentNullException(nameof(sessionInfo));
            Credentials = credentials ?? throw new ArgumentNullException(nameof(credentials));
            m_logger = logger;

            m_logger?.RtspSessionNew(Info.RemoteEndPoint);

            // Built over the same credentials; its Response value is the challenge sent with the
            // Unauthorized reply.
            m_auth = new DigestAuthentication(Credentials, "fss");
            // AutoReset is false, so the timer fires Close once after Info.Timeout. It is created
            // stopped and is first started by PLAY or SET_PARAMETER, so a session that has only
            // been set up does not time out.
            m_timer = new Timer(Info.Timeout.TotalMilliseconds) {AutoReset = false};
            m_timer.Elapsed += (_, _) => Close();
        }

        public void Dispose()
        {
            // Close runs before the timer is disposed, so the packet source is disconnected even
            // if the session was never torn down.
            Close();
            m_timer.Dispose();
        }

        public RtspSessionInfo Info { get; }
        public IPacketSource PacketSource { get; }
        public IRtspSink RtspSink { get; }
        public IInterleavedRtpSink RtpSink { get; }

        public string? Id { get; private set; }
        public RtspSessionState State { get; private set; } = RtspSessionState.Init;

        public IEnumerable<NetworkCredential> Credentials { get; }

        public void HandleRequest(Request request)
        {
            if (request == null)
            {
                throw new ArgumentNullException(nameof(request));
            }

            // A false result means a challenge has already been sent, so the request is dropped
            // without dispatch.
            if (!ValidateCredentials(request))
            {
                return;
            }

            switch (request.RequestLine.Method)
            {
            case RtspMethod.DESCRIBE:
                Describe(request);
                break;

            case RtspMethod.OPTIONS:
                Options(request);
                break;
            
            case RtspMethod.PLAY:
                Play(request);
                break;

            case RtspMethod.SETUP:
                Setup(request);
                break;

            case RtspMethod.SET_PARAMETER:
                SetParameter(request);
                break;

            case RtspMethod.TEARDOWN:
                Teardown(request);
                break;

            default:
                SendNotImplemented(request);
                break;
            }
        }


        private void Describe(Request request)
        {
            //NOTE: to ensure that NVR can see our media info we need to specify our IP Address in the o field!?

            var sdpBuilder = new StringBuilder();
            sdpBuilder.Append("v=0\n");
            sdpBuilder.Append($"o=- 0 0 IN IP4 {Info.LocalEndPoint.Address}\n");
            sdpBuilder.Append("s=LIVE VIEW\n");
            sdpBuilder.Append("t=0 0\n");
            sdpBuilder.Append("c=IN IP4 203.0.113.1\n");
            // MediaInfo is appended verbatim after the session-level lines written above.
            sdpBuilder.Append(PacketSource.MediaInfo);

            var response = new DescribeResponse(request.Header.CSeq, new SessionDescription(sdpBuilder.ToString()));
            RtspSink.Send(response);
        }
        
        private void Options(Request request)
        {
            // The advertised list is fixed and does not depend on State, unlike GetAllowedMethods.
            var response = new OptionsResponse(request.Header.CSeq, "DESCRIBE, SETUP, PLAY, SET_PARAMETER, TEARDOWN");
            RtspSink.Send(response);
        }
        
        private void Play(Request request)
        {
            // The state check runs first, so a PLAY in Init gets MethodNotValid rather than
            // SessionNotFound. The range and scale checks also guarantee that Range and Scale are
            // non-null when Seek uses them.
            if (!ValidateMethod(request.RequestLine.Method, request.Header.CSeq)) return;
            if (!ValidateSession(request.Header.Session, request.Header.CSeq)) return;
            if (!ValidateRange(request.Header.Range, request.Header.CSeq)) return;
            if (!ValidateScale(request.Header.Scale, request.Header.CSeq)) return;

            // The Session header advertises the timer interval, which is Info.Timeout, as the
            // session timeout.
            var response = new PlayResponse(request.Header.CSeq, new Session(Id, TimeSpan.FromMilliseconds(m_timer.Interval)));
            // Stop followed by Start restarts the countdown from the full interval, whether or not
            // the timer was running.
            m_timer.Stop();
            m_timer.Start();

            State = RtspSessionState.Playing;
            m_logger?.RtspSessionStartPlaying(request.RequestLine.Uri, Info.RemoteEndPoint);
            // The OK reply goes out before Seek, so the client has already been told success if
            // Seek throws; the exception is logged and rethrown to the caller of HandleRequest.
            RtspSink.Send(response);

            try
            {
                PacketSource.Seek(request.Header.CSeq, request.Header.Range.StartUtc, request.Header.Scale.Value);
            }
            catch (Exception ex)
            {
                m_logger?.TcpSessionSeekFailed(ex);
                throw;
            }
        }

        private void SetParameter(Request request)
        {
            if (!ValidateMethod(request.RequestLine.Method, request.Header.CSeq)) return;
            if (!ValidateSession(request.Header.Session, request.Header.CSeq)) return;

            // Only an empty SET_PARAMETER is accepted. It acts as a keep-alive that restarts the
            // timeout, while one with a body gets NotImplemented.
            if (request.Header.ContentLength != null && request.Header.ContentLength != 0)
            {
                SendNotImplemented(request);
                return;
            }
            
            var response = new StatusResponse(StatusCode.OK, request.Header.CSeq, new Session(Id, null));
            RtspSink.Send(response);
            m_timer.Stop();
            m_timer.Start();
        }
        private void Setup(Request request)
        {
            if (!ValidateTransport(request.Header.Transport, request.Header.CSeq)) return;
            if (!ValidateRequire(request.Header.Require, request.Header.CSeq)) return;
            
            // A Session header that matches the open Id answers AggregateOperationNotAllowed, and
            // any other Id answers SessionNotFound. Without the header, the first SETUP opens the
            // session and a later one gets MethodNotValid.
            if (request.Header.Session != null)
            {
                if (request.Header.Session.Id == Id)
                {
                    // Host sends {OPTIONS, SETUP, SETUP} -> required by the onvif standard
                    var preResponse = new StatusResponse(StatusCode.AggregateOperationNotAllowed, request.Header.CSeq);
                    RtspSink.Send(preResponse);
                    return;
                }
                else
                {
                    var preResponse = new StatusResponse(StatusCode.SessionNotFound, request.Header.CSeq);
                    RtspSink.Send(preResponse);
                    return;
                }
            }
            else
            {
                if (Id == null) //first time!?
                {
                    // The first interleaved channel from Transport becomes the RTP channel; if the
                    // packet source refuses to connect, the reply is BadRequest and the session
                    // stays in Init.
                    if (!Open(request.Header.Transport.InterleavedStart))
                    {
                        var preResponse = new StatusResponse(StatusCode.BadRequest, request.Header.CSeq);
                        RtspSink.Send(preResponse);
                        return;
                    }
                }
                else
                {
                    var preResponse = new StatusResponse(StatusCode.MethodNotValid, request.Header.CSeq);
                    RtspSink.Send(preResponse);
                    return;
                }
            }
            
            // The client's Transport header is echoed back unchanged.
            var response = new SetupResponse(request.Header.CSeq, new Session(Id), request.Header.Transport);
            RtspSink.Send(response);
        }
        
        private void Teardown(Request request)
        {
            if (!ValidateSession(request.Header.Session, request.Header.CSeq)) return;
            
            // The timer is stopped first so it cannot fire a second Close after this one.
            m_timer.Stop();
            Close();

            // Close has already cleared Id, so the OK reply carries no Session header.
            var response = new StatusResponse(StatusCode.OK, request.Header.CSeq);
            RtspSink.Send(response);
        }

        private bool Open(byte channel)
        {
            // The channel is set before the sink is handed to Connect.
            RtpSink.Channel = channel;

            if (PacketSource.Connect(RtpSink))
            {
                // Id is assigned only when Connect succeeds, so a null Id means the session is not
                // open.
                Id = RandomHelper.GetString(SESSION_ID_LEN);
                State = RtspSessionState.Ready;
                m_logger?.RtspSessionOpened(Info.RemoteEndPoint);
                return true;
            }

            m_logger?.RtspSessionCouldNotConnectToPacketSource(PacketSource.Url);
            return false;
        }

        private void Close()
        {
            // Close is also reached from Dispose and the timer, so Disconnect can run when no
            // connection was made.
            PacketSource.Disconnect();

            // Clearing Id and returning to Init allows a later SETUP without a Session header to
            // open the session again.
            Id = null;
            State = RtspSessionState.Init;
            m_logger?.RtspSessionClosed(Info.RemoteEndPoint);
        }

        private void SendNotImplemented(Request request)
        {
            m_logger?.RtspSessionReceivedNotImplemented(request.RequestLine.Method);
            var response = new StatusResponse(StatusCode.NotImplemented, request.Header.CSeq);
            RtspSink.Send(response);
        }

        private bool ValidateCredentials(Request request)
        {
            // With no credentials configured, every request passes without a check.
            if (!Credentials.Any())
            {
                return true;
            }

            if (m_auth.Check(request))
            {
                return true;
            }

            // A request without valid digest credentials is refused with Unauthorized and the
            // digest challenge.
            if (m_firstAuth)
            {
                m_firstAuth = false;
                var response = new StatusResponse(StatusCode.Unauthorized, request.Header.CSeq, null, null, null,
                    m_auth.Response);
                RtspSink.Send(response);
                return false;
            }

            // Every later failure, including the client's answer to the challenge, blocks this
            // thread for AuthTimeout and then throws. For example, if the first request has no
            // Authorization, it gets 401; if the retry is also wrong, it waits 5 s and then
            // AuthenticationException reaches the caller.
            System.Threading.Thread.Sleep(AuthTimeout);
            throw new AuthenticationException("RTSP client could not authorize");
        }

        private bool ValidateMethod(RtspMethod method, uint cSeq)
        {
            if (IsMethodValid(method)) return true;
            
            // The reply lists the methods allowed in the current State.
            var response = new StatusResponse(StatusCode.MethodNotValid, cSeq, null, GetAllowedMethods());
            RtspSink.Send(response);
            return false;
        }

        private bool ValidateTransport(Transport? transport, uint cSeq)
        {
            // Only interleaved TCP unicast is accepted; a UDP transport such as RTP/AVP, or
            // multicast, gets UnsupportedTransport.
            if (transport != null 
                && transport.Specifier == "RTP/AVP/TCP" 
                && transport.Delivery == "unicast")
            {
                return true;
            }
            var response = new StatusResponse(StatusCode.UnsupportedTransport, cSeq);
            RtspSink.Send(response);
            return false;
        }
        
        private bool ValidateRequire(string? require, uint cSeq)
        {
            if (string.IsNullOrEmpty(require)) return true;
            
            // Tokens are split on commas and compared exactly as written, with no trimming. For
            // example, if only "a" is supported, a Require of "a,b" is answered OptionNotSupported
            // with "b".
            var features = require.Split(',');
            var unsupportedFeatures = new List<string>();
            foreach (var feature in features)
            {
                if (!PacketSource.SupportedFeatures.Contains(feature))
                {
                    unsupportedFeatures.Add(feature);
                }
            }
            
            if (unsupportedFeatures.Count == 0) return true;
            
            var response = new StatusResponse(StatusCode.OptionNotSupported, cSeq, null, null, string.Join(", ", unsupportedFeatures));
            RtspSink.Send(response);
            return false;
        }

        private bool ValidateSession(Session? session, uint cSeq)
        {
            if (session != null && session.Id == Id)
            {
                return true;
            }

            var response = new StatusResponse(StatusCode.SessionNotFound, cSeq);
            RtspSink.Send(response);
            return false;
        }
        
        private bool ValidateRange(TimeRange? range, uint cSeq)
        {
            // The start must lie inside the source's valid range, and an end, if given, must be no
            // earlier than the start and no later than the range end. For example, with a valid
            // range of 10:00 to 11:00, a start of 10:30 with no end passes, while a start of 09:59
            // gets InvalidRange.
            if (range != null && range.StartUtc >= PacketSource.ValidRange.StartUtc
                              && range.StartUtc <= PacketSource.ValidRange.EndUtc
                              && (range.EndUtc == null
                                  || (range.EndUtc >= range.StartUtc
                                      && range.EndUtc <= PacketSource.ValidRange.EndUtc)))
            {
                return true;
            }

            var response = new StatusResponse(StatusCode.InvalidRange, cSeq);
            RtspSink.Send(response);
            return false;
        }

        private bool ValidateScale(double? scale, uint cSeq)
        {
            // A null scale compares false, so missing, zero and negative scales all get
            // ParameterNotUnderstood.
            if (scale > 0d)
            {
                return true;
            }
            
            var response = new StatusResponse(StatusCode.ParameterNotUnderstood, cSeq);
            RtspSink.Send(response);
            return false;
        }

        /// <summary>
        /// Init omits PLAY and SET_PARAMETER, matching IsMethodValid; any other state yields an
        /// empty list.
        /// </summary>
        private string GetAllowedMethods() => State switch
        {
            RtspSessionState.Init => $"{RtspMethod.DESCRIBE}, {RtspMethod.OPTIONS}, {RtspMethod.SETUP}, {RtspMethod.TEARDOWN}",
            RtspSessionState.Ready => $"{RtspMethod.DESCRIBE}, {RtspMethod.OPTIONS}, {RtspMethod.PLAY}, {RtspMethod.SET_PARAMETER}, {RtspMethod.SETUP}, {RtspMethod.TEARDOWN}",
            RtspSessionState.Playing => $"{RtspMethod.DESCRIBE}, {RtspMethod.OPTIONS}, {RtspMethod.PLAY}, {RtspMethod.SET_PARAMETER}, {RtspMethod.SETUP}, {RtspMethod.TEARDOWN}",
            _ => string.Empty
        };

        /// <summary>
        /// Only PLAY and SET_PARAMETER depend on State, and both need Ready or Playing; methods not
        /// listed are never valid.
        /// </summary>
        private bool IsMethodValid(RtspMethod desiredMethod) => desiredMethod switch
        {
            RtspMethod.DESCRIBE => true,
            RtspMethod.OPTIONS => true,
            RtspMethod.PLAY => State == RtspSessionState.Ready || State == RtspSessionState.Playing,
            RtspMethod.SET_PARAMETER => State == RtspSessionState.Ready || State == RtspSessionState.Playing,
            RtspMethod.SETUP => true,
            RtspMethod.TEARDOWN => true,
            _ => false
        };
    }
}
