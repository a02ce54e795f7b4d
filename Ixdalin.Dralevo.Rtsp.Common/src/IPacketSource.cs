/*
 * Describes a media source by its URL, media info, valid time range and features. Connect hands it
 * the sink for its packets, and Seek takes a sequence number, a UTC time and a speed.
 */
using Ixdalin.Dralevo.Rtsp.Common.Base;
using System;
using System.Collections.Generic;

namespace Ixdalin.Dralevo.Rtsp.Common
{
    public interface IPacketSource
    {
        Uri Url { get; }
        string MediaInfo { get; }
        TimeRange ValidRange { get; }
        HashSet<string> SupportedFeatures { get; }

        bool Connect(IInterleavedRtpSink packetSink);
        void Disconnect();
        void Seek(uint cseq, DateTime timeUtc, double speed);
    }
}
