using System;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.ComponentModel.DataAnnotations;
using System.Linq;
using System.Threading.Tasks;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using Microsoft.Extensions.Logging;
using Ixdalin.Dralevo.ForensicSearch.Common.Models;
using Ixdalin.Dralevo.ForensicSearch.Common.Services;
using Ixdalin.Dralevo.ForensicSearch.Common.Translation;

namespace Ixdalin.Dralevo.ForensicSearch.Common.ViewModels;

/// <summary>
/// Dialog for choosing the video start and end times in local time.
/// </summary>
public sealed partial class DateTimeSelectionPageViewModel : ObservableValidator, INavigationAware
{
    /// <summary>
    /// Tells the shared date and time pickers which end of the range they write to.
    /// </summary>
    private enum Selection
    {
        Start,
        End
    }

    private readonly ILogger<DateTimeSelectionPageViewModel> _logger;
    private readonly IQueryDataBuilder _queryDataBuilder;

    private Selection currentSelection;

    // Keep the interval selection while the dates are set from an interval
    private bool isSetFromInterval;

    /// <summary>
    /// Create instance with dependency injection.
    /// </summary>
    public DateTimeSelectionPageViewModel(ILogger<DateTimeSelectionPageViewModel> logger,
        IQueryDataBuilder queryDataBuilder)
    {
        _logger = logger;
        _queryDataBuilder = queryDataBuilder;
        // Fields are assigned directly, so no change handler or validation runs during
        // construction.
        startDate = DateTime.MinValue;
        startTime = DateTime.MinValue;
        endDate = DateTime.MinValue;
        endTime = DateTime.MinValue;
    }

    /// <summary>
    /// String describing the option to start today.
    /// </summary>
    public static string TodayDate => string.Format(System.Globalization.CultureInfo.CurrentCulture,
        Strings.DateTimeSelectionPageViewModel_RadioButton_Today, DateTime.Today.ToShortDateString());

    /// <summary>
    /// String describing the option to start since yesterday.
    /// </summary>
    public static string YesterdayDate => string.Format(System.Globalization.CultureInfo.CurrentCulture,
        Strings.DateTimeSelectionPageViewModel_RadioButton_SinceYesterday, DateTime.Today.AddDays(-1).ToShortDateString());

    /// <summary>
    /// Visibility for popup controls.
    /// </summary>
    public bool OverlayVisibility
        => DatePickerVisibility || TimePickerVisibility;

    /// <summary>
    /// Validation results for the input properties.
    /// </summary>
    public IEnumerable<ValidationResult> ValidationErrors
        => GetErrors()
            .GroupBy(e => e.ErrorMessage)
            .Select(e => e.FirstOrDefault());

    /// <summary>
    /// Local time of the video start.
    /// </summary>
    public DateTime CombinedStartTime => StartDate.Date.Add(StartTime.TimeOfDay);

    /// <summary>
    /// Local time of the video end.
    /// </summary>
    public DateTime CombinedEndTime => EndDate.Date.Add(EndTime.TimeOfDay);

    /// <summary>
    /// Validate the start and end time.
    /// </summary>
    public static ValidationResult ValidateStartDateTime(object obj,
        [SuppressMessage("Roslynator", "RCS1163:Unused parameter.")] ValidationContext context)
    {
        if (context is null)
            throw new ArgumentNullException(nameof(context));

        DateTimeSelectionPageViewModel viewModel = (DateTimeSelectionPageViewModel)context.ObjectInstance;

        // Equal start and end also count as an error, so the range must span at least one tick.
        if (viewModel.CombinedStartTime.CompareTo(viewModel.CombinedEndTime) >= 0)
            return new ValidationResult(Strings.DateTimeSelectionPageViewModel_Label_ErrorStartBeforeEnd);

        // Clears every recorded error, not only this property's. Each error depends on all four
        // fields, so a passing check must also remove stale errors left on the other fields.
        viewModel.ClearErrors();
        return ValidationResult.Success;
    }

    /// <summary>
    /// Validate that the end time is not in the future.
    /// </summary>
    public static ValidationResult ValidateEndDateTime(object obj,
        [SuppressMessage("Roslynator", "RCS1163:Unused parameter.")] ValidationContext context)
    {
        if (context is null)
            throw new ArgumentNullException(nameof(context));

        DateTimeSelectionPageViewModel viewModel = (DateTimeSelectionPageViewModel)context.ObjectInstance;

        // Strictly later than now is rejected, so an end equal to the current moment is accepted.
        if (viewModel.CombinedEndTime.CompareTo(DateTime.Now) > 0)
            return new ValidationResult(Strings.DateTimeSelectionPageViewModel_Label_ErrorEndInFuture);

        viewModel.ClearErrors();
        return ValidationResult.Success;
    }

    /// <summary>
    /// Attach handler on page loaded.
    /// </summary>
    public Task OnNavigatedToAsync(object? args = null)
    {
        // Subscribe, then pull once so the page shows the builder's current range on arrival.
        _queryDataBuilder.DataChanged += OnDataChanged;
        OnDataChanged(this, EventArgs.Empty);
        return Task.CompletedTask;
    }

    /// <summary>
    /// Detach handler on page unloaded.
    /// </summary>
    public Task OnNavigatedFromAsync(bool isBack = false)
    {
        // Detached so that builder changes are ignored while the page is not shown.
        _queryDataBuilder.DataChanged -= OnDataChanged;
        return Task.CompletedTask;
    }

    /// <summary>
    /// Set start or end to selected date.
    /// </summary>
    [RelayCommand]
    private void DatePickerSelect()
    {
        _logger.LogDebug("Selected {Selection} date {Date}", currentSelection, DatePickerDate.ToShortDateString());
        switch (currentSelection)
        {
            case Selection.Start:
                StartDate = DatePickerDate;
                break;
            case Selection.End:
                EndDate = DatePickerDate;
                break;
        }
        DatePickerVisibility = false;
    }

    /// <summary>
    /// Set start or end to selected time.
    /// </summary>
    [RelayCommand]
    private void TimePickerSelect()
    {
        // Only TimeOfDay is used later by CombinedStartTime and CombinedEndTime, so today's date
        // here is a placeholder.
        DateTime timePickerDateTime = DateTime.Today.Add(TimePickerTime);
        _logger.LogDebug("Selected {Selection} time {Time}", currentSelection, timePickerDateTime.TimeOfDay);
        switch (currentSelection)
        {
            case Selection.Start:
                StartTime = timePickerDateTime;
                break;
            case Selection.End:
                EndTime = timePickerDateTime;
                break;
        }
        TimePickerVisibility = false;
    }

    /// <summary>
    /// Start date button was clicked.
    /// </summary>
    [RelayCommand]
    private void StartDateClicked()
    {
        DatePickerDate = StartDate;
        // Toggles, so a second click on the same button closes the picker. The picker is seeded
        // with the current value first.
        DatePickerVisibility = !DatePickerVisibility;
        currentSelection = Selection.Start;
    }

    /// <summary>
    /// Start time button was clicked.
    /// </summary>
    [RelayCommand]
    private void StartTimeClicked()
    {
        TimePickerTime = StartTime.TimeOfDay;
        TimePickerVisibility = !TimePickerVisibility;
        currentSelection = Selection.Start;
    }

    /// <summary>
    /// End date button was clicked.
    /// </summary>
    [RelayCommand]
    private void EndDateClicked()
    {
        DatePickerDate = EndDate;
        DatePickerVisibility = !DatePickerVisibility;
        currentSelection = Selection.End;
    }

    /// <summary>
    /// End time button was clicked.
    /// </summary>
    [RelayCommand]
    private void EndTimeClicked()
    {
        TimePickerTime = EndTime.TimeOfDay;
        TimePickerVisibility = !TimePickerVisibility;
        currentSelection = Selection.End;
    }

    /// <summary>
    /// Command fired when the IsChecked property is set to true.
    /// </summary>
    [RelayCommand]
    private void ResetTimeFromInterval() => UpdateInterval();

    /// <summary>
    /// The builder holds UTC times, and this page edits local times.
    /// </summary>
    private void OnDataChanged(object? sender, EventArgs e) => SetFromRange(_queryDataBuilder.StartTimeUtc, _queryDataBuilder.EndTimeUtc);

    private void SetFromRange(DateTime startTimeUtc, DateTime endTimeUtc)
    {
        DateTime localEndTime = endTimeUtc.ToLocalTime();
        EndDate = localEndTime.Date;
        EndTime = TruncateToSeconds(localEndTime);
        DateTime localStartTime = startTimeUtc.ToLocalTime();
        StartDate = localStartTime.Date;
        StartTime = TruncateToSeconds(localStartTime);
        // Set last so the preset shows Custom for a range received from the builder. Each field
        // set above has already set Custom and called SendDateChanged.
        TimeInterval = TimeInterval.Custom;
    }

    private static DateTime TruncateToSeconds(DateTime dateTime)
    {
        // Example: 12:00:05.4 becomes 12:00:05.
        return dateTime.AddTicks(-(dateTime.Ticks % TimeSpan.TicksPerSecond));
    }

    /// <summary>
    /// Start or end date or time was changed.
    /// </summary>
    private void SendDateChanged()
    {
        _logger.LogDebug("Date time selection changed to start: {CombinedStartTime}, end: {CombinedEndTime}", CombinedStartTime, CombinedEndTime);
        // Only a range with no recorded validation error is passed on to the builder, converted
        // from local time to UTC.
        if (!HasErrors)
        {
            // DataChanged is detached around SetTimeRange so that any DataChanged it raises does
            // not run SetFromRange, which would rewrite all four fields and reset TimeInterval to
            // Custom.
            _queryDataBuilder.DataChanged -= OnDataChanged;
            _queryDataBuilder.SetTimeRange(CombinedStartTime.ToUniversalTime(), CombinedEndTime.ToUniversalTime());
            _queryDataBuilder.DataChanged += OnDataChanged;
        }
    }

    private void UpdateInterval()
    {
        switch (TimeInterval)
        {
            case TimeInterval.LastHalfHour:
                SetFromInterval(TimeSpan.FromMinutes(30));
                break;
            case TimeInterval.LastOneHour:
                SetFromInterval(TimeSpan.FromHours(1));
                break;
            case TimeInterval.LastTwoHours:
                SetFromInterval(TimeSpan.FromHours(2));
                break;
            case TimeInterval.LastFourHours:
                SetFromInterval(TimeSpan.FromHours(4));
                break;
            case TimeInterval.Today:
                // Span from local midnight to now, so the start lands on today's midnight.
                SetFromInterval(DateTime.Now - DateTime.Today);
                break;
            case TimeInterval.SinceYesterday:
                SetFromInterval(DateTime.Now - DateTime.Today.AddDays(-1));
                break;
            case TimeInterval.LastThreeDays:
                // Starts at midnight two days ago, so the range covers today plus the two days
                // before it.
                SetFromInterval(DateTime.Now - DateTime.Today.AddDays(-2));
                break;
            case TimeInterval.LastWeek:
                // Starts at midnight seven days ago, so it spans more than seven full days.
                SetFromInterval(DateTime.Now - DateTime.Today.AddDays(-7));
                break;
            // Custom leaves the current start and end untouched.
            case TimeInterval.Custom:
            default:
                break;
        }
    }

    private void SetFromInterval(TimeSpan timeSpan)
    {
        // Each of the four field sets below calls SendDateChanged, so the builder can receive
        // intermediate ranges before the start is updated.
        isSetFromInterval = true;
        // End must be set first, because the start is computed from CombinedEndTime.
        SetEndTimeToNow();
        // Drops the sub-second part so the span matches the second-truncated end. Example: Today
        // at 14:05:30.750 gives 14:05:30.750, truncated to 14:05:30, and with end 14:05:30 the
        // start becomes 00:00:00 today.
        TimeSpan secondTruncatedTimeSpan = new(timeSpan.Days, timeSpan.Hours, timeSpan.Minutes, timeSpan.Seconds);
        DateTime startDateTime = CombinedEndTime - secondTruncatedTimeSpan;
        StartDate = startDateTime.Date;
        StartTime = TruncateToSeconds(startDateTime);
        isSetFromInterval = false;
    }

    /// <summary>
    /// Reset end date and time to current time.
    /// </summary>
    private void SetEndTimeToNow()
    {
        EndDate = DateTime.Now.Date;
        EndTime = TruncateToSeconds(DateTime.Now);
    }

    [ObservableProperty]
    [NotifyDataErrorInfo]
    [CustomValidation(typeof(DateTimeSelectionPageViewModel), nameof(ValidateStartDateTime))]
    [CustomValidation(typeof(DateTimeSelectionPageViewModel), nameof(ValidateEndDateTime))]
    [NotifyPropertyChangedFor(nameof(ValidationErrors))]
    private DateTime startDate;

    [ObservableProperty]
    [NotifyDataErrorInfo]
    [CustomValidation(typeof(DateTimeSelectionPageViewModel), nameof(ValidateStartDateTime))]
    [CustomValidation(typeof(DateTimeSelectionPageViewModel), nameof(ValidateEndDateTime))]
    [NotifyPropertyChangedFor(nameof(ValidationErrors))]
    private DateTime startTime;

    [ObservableProperty]
    [NotifyDataErrorInfo]
    [CustomValidation(typeof(DateTimeSelectionPageViewModel), nameof(ValidateStartDateTime))]
    [CustomValidation(typeof(DateTimeSelectionPageViewModel), nameof(ValidateEndDateTime))]
    [NotifyPropertyChangedFor(nameof(ValidationErrors))]
    private DateTime endDate;

    [ObservableProperty]
    [NotifyDataErrorInfo]
    [CustomValidation(typeof(DateTimeSelectionPageViewModel), nameof(ValidateStartDateTime))]
    [CustomValidation(typeof(DateTimeSelectionPageViewModel), nameof(ValidateEndDateTime))]
    [NotifyPropertyChangedFor(nameof(ValidationErrors))]
    private DateTime endTime;

    [ObservableProperty]
    private DateTime datePickerDate;

    [ObservableProperty]
    private TimeSpan timePickerTime;

    [ObservableProperty]
    [NotifyPropertyChangedFor(nameof(OverlayVisibility))]
    private bool datePickerVisibility;

    [ObservableProperty]
    [NotifyPropertyChangedFor(nameof(OverlayVisibility))]
    private bool timePickerVisibility;

    [ObservableProperty]
    private bool isEndTimeFocused;

    [ObservableProperty]
    private TimeInterval timeInterval;

    /// <summary>
    /// Called on start date was changed, send date for evaluation.
    /// </summary>
    partial void OnStartDateChanged(DateTime value)
    {
        if (!isSetFromInterval)
        {
            // Any manual edit turns the preset into Custom. Custom makes UpdateInterval do
            // nothing, so this does not cascade.
            TimeInterval = TimeInterval.Custom;
        }
        SendDateChanged();
    }

    /// <summary>
    /// Called on start time was changed, send date for evaluation.
    /// </summary>
    partial void OnStartTimeChanged(DateTime value)
    {
        if (!isSetFromInterval)
        {
            TimeInterval = TimeInterval.Custom;
        }
        SendDateChanged();
    }

    /// <summary>
    /// Called on end date was changed, send date for evaluation.
    /// </summary>
    partial void OnEndDateChanged(DateTime value)
    {
        if (!isSetFromInterval)
        {
            TimeInterval = TimeInterval.Custom;
        }
        SendDateChanged();
    }

    /// <summary>
    /// Called on end time was changed, send date for evaluation.
    /// </summary>
    partial void OnEndTimeChanged(DateTime value)
    {
        if (!isSetFromInterval)
        {
            TimeInterval = TimeInterval.Custom;
        }
        SendDateChanged();
    }

    /// <summary>
    /// Called on time interval was changed, update corresponding interval.
    /// </summary>
    partial void OnTimeIntervalChanged(TimeInterval value) => UpdateInterval();
}
