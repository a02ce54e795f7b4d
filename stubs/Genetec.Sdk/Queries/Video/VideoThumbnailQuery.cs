// Stand-in of the host SDK (Genetec.Sdk): a query for video thumbnails. The stand-in's archive (the data file) holds
// metadata only, no video, so a thumbnail is blank placeholder art: one row for each time asked, whose Thumbnail column
// holds a plain grey 16:9 BMP, as wide as asked but at most MaxWidth pixels, where the camera has recorded at that time,
// and no bytes (an empty array) where it has not.
using System.Data;

namespace Genetec.Sdk.Queries.Video;

public sealed class VideoThumbnailQuery : ReportQuery
{
    private const int MaxWidth = 320;

    private readonly List<(Guid Camera, VideoThumbnailQueryItem Item)> items = [];

    internal VideoThumbnailQuery(Engine engine)
        : base(engine)
    {
    }

    public void AddTimestamp(Guid camera, DateTime time, int width) =>
        this.items.Add((camera, new VideoThumbnailQueryItem(time, width)));

    public void AddTimestamps(Guid camera, List<VideoThumbnailQueryItem> items) =>
        this.items.AddRange(items.Select(i => (camera, i)));

    private protected override (int MessageId, Task<QueryCompletedEventArgs> Completion) Start()
    {
        var table = new DataTable();
        table.Columns.Add("Thumbnail", typeof(byte[]));
        foreach (var (camera, item) in this.items)
        {
            table.Rows.Add(this.Engine.System.IsRecorded(camera, ArchiveData.ToUtc(item.Time))
                ? Bitmap(Math.Clamp(item.Width, 1, MaxWidth))
                : Array.Empty<byte>());
        }

        return (this.Engine.System.NextMessageId(), Task.FromResult(new QueryCompletedEventArgs(table, true, ReportError.NoError, null)));
    }

    /// <summary>A grey 24-bit BMP of this width, 16:9: file header, BITMAPINFOHEADER, rows padded to 4 bytes.</summary>
    private static byte[] Bitmap(int width)
    {
        var height = Math.Max(1, width * 9 / 16);
        var stride = (width * 3 + 3) / 4 * 4;
        var bytes = new byte[54 + stride * height];
        using var writer = new BinaryWriter(new MemoryStream(bytes));
        writer.Write("BM"u8);
        writer.Write(bytes.Length);
        writer.Write(0);
        writer.Write(54);
        writer.Write(40);
        writer.Write(width);
        writer.Write(height);
        writer.Write((short)1);
        writer.Write((short)24);
        writer.Write(0);
        writer.Write(stride * height);
        Array.Fill(bytes, (byte)0x80, 54, stride * height);
        return bytes;
    }
}

/// <summary>One thumbnail asked for: the time and the width.</summary>
public sealed class VideoThumbnailQueryItem
{
    public VideoThumbnailQueryItem(DateTime time, int width)
    {
        this.Time = time;
        this.Width = width;
    }

    public DateTime Time { get; }

    public int Width { get; }
}
