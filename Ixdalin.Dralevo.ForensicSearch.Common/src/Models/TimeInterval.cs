namespace Ixdalin.Dralevo.ForensicSearch.Common.Models;

/// <summary>
/// The time range presets of the date and time page. Custom keeps the start and end as entered.
/// </summary>
public enum TimeInterval
{
    Custom,
    LastHalfHour,
    LastOneHour,
    LastTwoHours,
    LastFourHours,
    Today,
    SinceYesterday,
    LastThreeDays,
    LastWeek,
}
