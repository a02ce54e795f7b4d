// Stand-in of the host SDK (Genetec.Sdk): a query for video thumbnails. The stand-in's archive (the data file) holds
// metadata only, no video, so this query fails: EndQuery throws InvalidOperationException.
namespace Genetec.Sdk.Queries.Video;

public sealed class VideoThumbnailQuery : ReportQuery
{
    private readonly List<(Guid Camera, VideoThumbnailQueryItem Item)> items = [];

    internal VideoThumbnailQuery(Engine engine)
        : base(engine)
    {
    }

    public void AddTimestamp(Guid camera, DateTime time, int width) =>
        this.items.Add((camera, new VideoThumbnailQueryItem(time, width)));

    public void AddTimestamps(Guid camera, List<VideoThumbnailQueryItem> items) =>
        this.items.AddRange(items.Select(i => (camera, i)));

    private protected override (int MessageId, Task<QueryCompletedEventArgs> Completion) Start() =>
        (this.Engine.System.NextMessageId(),
         Task.FromException<QueryCompletedEventArgs>(new InvalidOperationException(
             $"The archive of this host holds no video, so none of the {this.items.Count} thumbnails can be made")));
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
