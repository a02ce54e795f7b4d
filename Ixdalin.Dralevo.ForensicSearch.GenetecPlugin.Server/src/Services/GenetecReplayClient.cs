using Ixdalin.Dralevo.ForensicSearch.Infrastructure.ForensicSearch.Interfaces;
using Ixdalin.Dralevo.ForensicSearch.Infrastructure.ForensicSearch.RtspServer;
using Ixdalin.Dralevo.Rtsp.Common.Rtp;
using Genetec.Sdk;
using Genetec.Sdk.Media.Reader;
using Microsoft.Extensions.Logging;
using System.Buffers.Binary;
using Ixdalin.Dralevo.Common.Exceptions;
using Ixdalin.Dralevo.Rtsp.Common;
using System.Security.Cryptography;

namespace Ixdalin.Dralevo.ForensicSearch.GenetecPlugin.Server.Services;

/// <summary>
/// Implementation of IReplayClient to read metadata for Replay.
/// </summary>
sealed class GenetecReplayClient : IReplayClient
{
    readonly ILogger logger;
    readonly IEngine engine;
    readonly IArchiveCommunicator archiver;
    const byte VcdPayloadType = 98;

    PlaybackStreamReader? streamReader;
    static readonly RNGCryptoServiceProvider Rng = new RNGCryptoServiceProvider();

    /// <summary>
    /// Initializes a new instance of the <see cref="GenetecReplayClient"/> class.
    /// </summary>
    public GenetecReplayClient(ILogger<GenetecReplayClient> logger, IEngine engine, IArchiveCommunicator archiver)
    {
        this.logger = logger;
        this.engine = engine;
        this.archiver = archiver;
    }

    /// <inheritdoc/>
    public bool CreateReader(Guid cameraGuid)
    {
        Guid metaDataStreamGuid = archiver.GetIxdalinVcdMetaDataStreamFor(cameraGuid);
        if (metaDataStreamGuid == Guid.Empty)
        {
            logger.LogError("Ixdalin VCD Stream could not be found for camera GUID: {CameraGUID}. Genetec Replay Client could not be created.", cameraGuid);
            return false;
        }

        this.streamReader = PlaybackStreamReader.CreateReader(engine, cameraGuid, metaDataStreamGuid);
        return true;
    }

    /// <inheritdoc/>
    public async Task ConnectAsync(CancellationToken ct)
    {
        if (this.streamReader == null)
        {
            throw new InvalidOperationException("Create Reader first before connecting");
        }

        await this.streamReader.ConnectAsync(ct).ConfigureAwait(false);
    }

    /// <inheritdoc/>
    public async Task SeekAndPlayAsync(uint cseq, DateTime time, IInterleavedRtpSink packetWriter, CancellationToken ct)
    {
        ArgumentNullHelper.ThrowIfNull(packetWriter, nameof(packetWriter));

        if (this.streamReader == null)
        {
            throw new InvalidOperationException("Trying seek on unopened archive track");
        }

        try
        {
            await this.streamReader.SeekAsync(time, ct).ConfigureAwait(false);
            ushort seqNumber = GetRandomShort();

            var currentFrameData = await GetNextFrameDataAsync(ct).ConfigureAwait(false);
            if (currentFrameData.IsEmpty)
            {
                currentFrameData.Data.Add(Array.Empty<byte>());
                SendFrame(cseq, packetWriter, currentFrameData, ref seqNumber, 0, true);
                return;
            }

            uint timestampRTP = 0;
            while (!currentFrameData.IsEmpty)
            {
                ct.ThrowIfCancellationRequested();
                var nextFrameData = await GetNextFrameDataAsync(ct).ConfigureAwait(false);
                SendFrame(cseq, packetWriter, currentFrameData, ref seqNumber, timestampRTP, nextFrameData.IsEmpty);
                timestampRTP += (uint)(((nextFrameData.Time - currentFrameData.Time).Ticks) * 90L / TimeSpan.TicksPerMillisecond);
                currentFrameData = nextFrameData;
            }
        }
        catch (OperationCanceledException)
        {
            throw;
        }
        catch (Exception ex)
        {
            logger.LogError(ex, "Error occurred during replay session: {ErrorMessage}", ex.Message);
            throw;
        }
    }

    /// <inheritdoc/>
    public void Dispose()
    {
        this.streamReader?.Dispose();
    }

    /// <summary>
    /// Creates a random value to be used as the first RTP sequence number.
    /// </summary>
    /// <returns>Returns a ushort that acts as a base sequence number.</returns>
    static ushort GetRandomShort()
    {
        byte[] tmp = new byte[2];
        Rng.GetBytes(tmp);
        return BitConverter.ToUInt16(tmp, 0);
    }

    /// <summary>
    /// This method parses a VCD metadata blob, which starts at the begining of the data array until its offset+Count, and extracts
    /// the first VCD tag which is returned.
    /// </summary>
    /// <param name="data">The VCD data blob.</param>
    /// <returns></returns>
    static ArraySegment<byte> GetNextVcdTag(ArraySegment<byte> data)
    {
        var rdSpan = data.AsSpan();
        rdSpan = rdSpan.Slice(0, 4);

        var tag = BinaryPrimitives.ReadUInt32BigEndian(rdSpan);
        var length = (int)(tag & 0xFFF);

        var totalLength = 4 + length;

        return new ArraySegment<byte>(data.Array!, data.Offset, totalLength);
    }

    /// <summary>
    /// Takes a VCD metadata blob (potentially containing multiple VCD tags), splits them up into individual VCD tags and repackages them into
    /// a list of byte arrays, which fit into RTP packages (around 1374B), such that no VCD tag is split across RTP packages.
    /// </summary>
    /// <param name="vcdBlob">The VCD Blob, containing one or multiple VCD tags.</param>
    /// <returns>A list of byte arrays, each fitting in a RTP package and each containing complete VCD tags.</returns>
    static List<byte[]> SplitVcdBlobForRtpPackets(ArraySegment<byte> vcdBlob)
    {
        List<byte[]> rtpPackages = new List<byte[]>();
        // start out with an empty list, no tag bytes read, yet.
        var outputBuffer = new List<byte>();

        // remaining vcdBlob is empty, when Count = 0.
        while (vcdBlob.Count > 0)
        {
            var firstTag = GetNextVcdTag(vcdBlob);
            if ((outputBuffer.Count + firstTag.Count) >= 1374)
            {
                // sorry, buffer full. add to package, create a new one
                rtpPackages.Add(outputBuffer.ToArray());
                outputBuffer = new List<byte>();
            }

            // now that the buffer is guaranteed to have space, add the (next) entire tag and proceed.
            outputBuffer.AddRange(firstTag);
            vcdBlob = new ArraySegment<byte>(vcdBlob.Array!, vcdBlob.Offset + firstTag.Count, vcdBlob.Count - firstTag.Count);
        }

        // there will still be parts left in the buffer at the end.
        rtpPackages.Add(outputBuffer.ToArray());
        return rtpPackages;
    }

    /// <summary>
    /// Get next block of frame data to send. Has to be split into array of array of bytes to fit max RTP package size
    /// on the socket
    /// </summary>
    sealed record TimedFrameData(DateTime Time, List<byte[]> Data)
    {
        public TimedFrameData() : this(default, new List<byte[]>())
        {
        }

        public bool IsEmpty => Data.Count == 0;
    };

    async Task<TimedFrameData> GetNextFrameDataAsync(CancellationToken ct)
    {
        if (this.streamReader == null)
        {
            throw new InvalidOperationException("Trying seek on unopend archive track");
        }

        try
        {
            using (var rawData = await this.streamReader.ReadAsync(ct).ConfigureAwait(false))
            {
                if (rawData == null)
                {
                    return new TimedFrameData();
                }

                if (rawData.Format != MimeTypes.ApplicationVcd)
                {
                    logger.LogError("Read data that is not Metadata");
                    return new TimedFrameData();
                }

                return new TimedFrameData(rawData.FrameTime, SplitVcdBlobForRtpPackets(rawData.Data));
            }
        }
        catch (EndReachedException)
        {
            logger.LogDebug("Reached end of track");
            return new TimedFrameData();
        }
        catch (ConnectionLostException)
        {
            logger.LogError("Lost connection to Genetec Archive while reading metadata!");
            return new TimedFrameData();
        }
    }

    void SendFrame(uint cseq, IInterleavedRtpSink packetWriter, TimedFrameData timedFrameData, ref ushort seqNumber, uint timestampRTP, bool sendTFlag)
    {
        for (int i = 0; i < timedFrameData.Data.Count; i++)
        {
            RtpPacket rtppacket;
            if (i == 0)
            {
                rtppacket = OnvifExtensions.CreateWithOnvifExtension(VcdPayloadType, timedFrameData.Data[i]);
                rtppacket.SetOnvifTimestamp(timedFrameData.Time.ToUniversalTime());
                rtppacket.SetOnvifCseq((byte)cseq);

                if (sendTFlag)
                {
                    logger.LogDebug("Set termination flag");
                    rtppacket.SetOnvifFlag(OnvifMarker.terminationFlag, true);
                }
            }
            else
            {
                rtppacket = new RtpPacket(VcdPayloadType, timedFrameData.Data[i]);
            }

            rtppacket.Clock = timestampRTP;
            rtppacket.SequenceNumber = seqNumber++;
            rtppacket.Marker = i == timedFrameData.Data.Count - 1;

            try
            {
                packetWriter.Send(rtppacket);
            }
            catch (Exception ex) when (ex is ObjectDisposedException or IOException or System.Net.Sockets.SocketException)
            {
                logger.LogDebug("Terminate replay due to closed rtsp connection to FSS");
                throw new OperationCanceledException("Replay terminated due to closed rtsp connection", ex);
            }
        }
    }
}
