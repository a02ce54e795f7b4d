// Stand-in of the host SDK (Genetec.Sdk): a time range.
namespace Genetec.Sdk.Media;

public sealed class DateTimeRange
{
    public DateTime StartTime { get; set; }

    public DateTime EndTime { get; set; }
}
