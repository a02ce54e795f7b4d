/*
 * Tests the date and time selection page against a real DefaultQueryDataBuilder, so each test can
 * read the range the page hands on. The constructor builds the page from the view-model
 * registrations, swaps in null loggers and that builder, then runs its navigation step once.
 * Custom ranges go in through Enter; presets go in by setting TimeInterval. The builder keeps the
 * last range the page accepted.
 */
using Ixdalin.Dralevo.ForensicSearch.Common.Models;
using Ixdalin.Dralevo.ForensicSearch.Common.Services;
using Ixdalin.Dralevo.ForensicSearch.Common.Translation;
using Ixdalin.Dralevo.ForensicSearch.Common.ViewModels;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Logging;
using Microsoft.Extensions.Logging.Abstractions;

namespace ForensicSearch.Tests.ViewModels;

public class DateTimeSelectionPageViewModelTests
{
    /// <summary>
    /// The builder is registered as an instance, so the tests read back the same object the page
    /// writes to.
    /// </summary>
    private readonly DefaultQueryDataBuilder builder = new();
    private readonly DateTimeSelectionPageViewModel page;

    public DateTimeSelectionPageViewModelTests()
    {
        var services = new ServiceCollection().AddViewModels();
        services.AddSingleton(typeof(ILogger<>), typeof(NullLogger<>));
        services.AddSingleton<IQueryDataBuilder>(builder);
        page = services.BuildServiceProvider().GetRequiredService<DateTimeSelectionPageViewModel>();
        // A constructor cannot await, so the navigation step is waited on synchronously before any
        // test runs.
        page.OnNavigatedToAsync().GetAwaiter().GetResult();
    }

    /// <summary>
    /// The date fields get midnight of each day and the time fields get the full value.
    /// </summary>
    private void Enter(DateTime start, DateTime end)
    {
        page.StartDate = start.Date;
        page.StartTime = start;
        page.EndDate = end.Date;
        page.EndTime = end;
    }

    [Fact]
    public void A_custom_range_is_handed_to_the_builder_in_UTC()
    {
        // Yesterday 09:00 to 11:00, a range in the past with its start before its end.
        DateTime start = DateTime.Today.AddDays(-1).AddHours(9), end = start.AddHours(2);

        Enter(start, end);

        Assert.False(page.HasErrors);
        Assert.Equal(TimeInterval.Custom, page.TimeInterval);
        Assert.Equal((start.ToUniversalTime(), end.ToUniversalTime()), (builder.StartTimeUtc, builder.EndTimeUtc));
    }

    [Fact]
    public void A_start_not_before_the_end_or_an_end_in_the_future_is_rejected_and_not_handed_on()
    {
        DateTime start = DateTime.Today.AddDays(-1).AddHours(9), end = start.AddHours(2);
        Enter(start, end);

        // An end equal to the start counts as not after it and is rejected.
        page.EndTime = start;
        Assert.Equal(Strings.DateTimeSelectionPageViewModel_Label_ErrorStartBeforeEnd, Assert.Single(page.ValidationErrors).ErrorMessage);

        page.EndTime = end;
        Assert.False(page.HasErrors);
        // An end date of tomorrow puts the end in the future, so the second error appears.
        page.EndDate = DateTime.Today.AddDays(1);
        Assert.Equal(Strings.DateTimeSelectionPageViewModel_Label_ErrorEndInFuture, Assert.Single(page.ValidationErrors).ErrorMessage);

        // The builder still holds yesterday's 09:00 to 11:00, because neither invalid range was
        // handed on.
        Assert.Equal((start.ToUniversalTime(), end.ToUniversalTime()), (builder.StartTimeUtc, builder.EndTimeUtc));
    }

    /// <summary>
    /// Rolling presets give minutes back from the end; calendar presets give days back to midnight,
    /// e.g. Today is 0 (midnight today) and LastWeek is 7.
    /// </summary>
    [Theory]
    [InlineData(TimeInterval.LastHalfHour, 30, null)]
    [InlineData(TimeInterval.LastOneHour, 60, null)]
    [InlineData(TimeInterval.LastTwoHours, 120, null)]
    [InlineData(TimeInterval.LastFourHours, 240, null)]
    [InlineData(TimeInterval.Today, null, 0)]
    [InlineData(TimeInterval.SinceYesterday, null, 1)]
    [InlineData(TimeInterval.LastThreeDays, null, 2)]
    [InlineData(TimeInterval.LastWeek, null, 7)]
    public void A_preset_hands_the_builder_a_range_ending_now(TimeInterval preset, int? minutes, int? daysBackToMidnight)
    {
        page.TimeInterval = preset;

        DateTime end = builder.EndTimeUtc.ToLocalTime(), start = builder.StartTimeUtc.ToLocalTime();
        Assert.InRange(DateTime.Now - end, TimeSpan.Zero, TimeSpan.FromSeconds(2));
        // The end is cut to whole seconds.
        Assert.Equal(0, end.Millisecond);
        // E.g. an end of 14:30:05 gives 13:30:05 for LastOneHour, and midnight of the previous day
        // for SinceYesterday.
        DateTime expectedStart = minutes is int m ? end.AddMinutes(-m) : end.Date.AddDays(-daysBackToMidnight!.Value);
        // The span is taken a moment before the end is read, so the start may come out up to a second late.
        Assert.InRange(start, expectedStart, expectedStart.AddSeconds(1));
        // Filling the range does not switch the interval to Custom.
        Assert.Equal(preset, page.TimeInterval);
        Assert.False(page.HasErrors);
    }
}
