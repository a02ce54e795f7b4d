/*
 * Holds the forensic search filter state, the selected cameras and time range, as an immutable
 * QueryData that is replaced whenever messenger messages report new camera or time selections.
 * Each replacement of Data raises change notifications and re-evaluates whether the configure
 * command can run. It also broadcasts a SearchConfiguredMessage that carries the data when both
 * times are set and every camera has a rule, or null otherwise. The configure command fetches
 * per-camera configurations, then one thumbnail per camera, and only then opens the configuration
 * dialog, whose non-empty result becomes the new Data. Server errors become one localized error
 * text, and progress fractions reach the UI dispatcher as percentages.
 */
namespace Ixdalin.Dralevo.ForensicSearch.Common.ViewModels;

using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using CommunityToolkit.Mvvm.Messaging;
using Exceptions;
using Messages;
using Microsoft.Extensions.Logging;
using Models;
using Services;
using System;
using System.CodeDom.Compiler;
using System.Collections.Generic;
using System.Diagnostics.Contracts;
using System.Diagnostics.CodeAnalysis;
using System.Globalization;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Input;
using System.Windows.Threading;
using Translation;

public partial class FiltersViewModel : ObservableRecipient, IFiltersViewModel, IErrorService, ISearchProgressService, IRecipient<SelectedCamerasChangedMessage>, IRecipient<SelectedTimesChangedMessage>
{
    #region Fields

    private readonly ILogger<FiltersViewModel> m_logger;
    private readonly ICameraService m_cameraService;
    private readonly IDialogService m_dialogService;
    private readonly IDispatcherService m_dispatcherService;
    private readonly IQueryService m_queryService;

    /// <summary>
    /// Set true for the whole run of ConfigureTasksAsync and reset in its finally block; changes
    /// also refresh ShowProgress.
    /// </summary>
    [ObservableProperty]
    [NotifyPropertyChangedFor(nameof(ShowProgress))]
    private bool m_isConfigSearchOngoing;

    /// <summary>
    /// While true, CanConfigureTasks is false; each change makes ConfigureTasksCommand re-query
    /// CanExecute and refreshes ShowProgress.
    /// </summary>
    [ObservableProperty]
    [NotifyPropertyChangedFor(nameof(ShowProgress))]
    [NotifyCanExecuteChangedFor(nameof(ConfigureTasksCommand))]
    private bool m_isIvaSearchOngoing;

    /// <summary>
    /// Percentage for the progress bar: UpdateProgress multiplies the reported fraction by 100, so
    /// 0.4 shows as 40. It is reset to 0 when configuring ends.
    /// </summary>
    [ObservableProperty]
    private double m_searchProgress;

    #endregion

    #region Constructors

    /// <summary>
    /// The messenger goes to ObservableRecipient, which registers the IRecipient handlers only
    /// while IsActive is true.
    /// </summary>
    public FiltersViewModel(
        ILogger<FiltersViewModel> logger,
        IMessenger messenger,
        ICameraService cameraService,
        IDialogService dialogService,
        IDispatcherService dispatcherService,
        IQueryService queryService,
        ICameraSelectionViewModel cameraSelectionViewModel,
        IDateTimeSelectionViewModel dateTimeSelectionViewModel)
        : base(messenger)
    {
        m_logger = logger;
        m_cameraService = cameraService;
        m_dialogService = dialogService;
        m_dispatcherService = dispatcherService;
        m_queryService = queryService;
        this.CameraSelectionViewModel = cameraSelectionViewModel;
        this.DateTimeSelectionViewModel = dateTimeSelectionViewModel;
    }

    #endregion

    #region Properties

    /// <summary>
    /// True while either search runs, so one progress display serves both.
    /// </summary>
    public bool ShowProgress => this.IsConfigSearchOngoing || this.IsIvaSearchOngoing;

    /// <summary>
    /// Gets whether the times are valid. For example, the times must not be their default values.
    /// </summary>
    public bool IsTimeValid => this.Data.StartTimeUtc != default && this.Data.EndTimeUtc != default;

    /// <summary>
    /// Gets whether a camera is selected.
    /// </summary>
    public bool IsACameraSelected => this.Data.Configs.Any();

    /// <summary>
    /// What was selected in the filters menu.
    /// </summary>
    [ObservableProperty] [NotifyPropertyChangedFor(nameof(IsTimeValid))] [NotifyPropertyChangedFor(nameof(IsACameraSelected))] [NotifyPropertyChangedFor(nameof(SerializedFilterData))] [NotifyCanExecuteChangedFor(nameof(ConfigureTasksCommand))]
    private QueryData m_data = new(Enumerable.Empty<CameraConfig>(), DateTime.UtcNow.AddMinutes(-2), DateTime.UtcNow);

    /// <summary>
    /// Error message to show.
    /// </summary>
    [ObservableProperty] private string m_errorMessage = "";

    /// <summary>
    /// Gets or sets the camera selection view model.
    /// </summary>
    public ICameraSelectionViewModel CameraSelectionViewModel { get; set; }

    /// <summary>
    /// Gets or sets the date time selection view model.
    /// </summary>
    public IDateTimeSelectionViewModel DateTimeSelectionViewModel { get; set; }

    /// <summary>
    /// Forwards to ObservableRecipient.IsActive, so toggling it through the interface registers or
    /// unregisters this instance for messages.
    /// </summary>
    bool IFiltersViewModel.IsActive
    {
        get => base.IsActive;
        set => base.IsActive = value;
    }

    #endregion

    #region Methods

    /// <summary>
    /// For example, valid times, two selected cameras and no IVA search give true; an empty camera
    /// selection gives false. It is re-evaluated whenever Data or IsIvaSearchOngoing changes.
    /// </summary>
    private bool CanConfigureTasks => this.IsTimeValid && this.IsACameraSelected && !this.IsIvaSearchOngoing;

    #region Command Methods Async

    /// <summary>
    /// Configure search params.
    /// </summary>
    /// <returns> The task to await. </returns>
    [RelayCommand(CanExecute = nameof(CanConfigureTasks))]
    private async Task ConfigureTasksAsync()
    {
        this.m_logger.LogDebug("Configuring tasks");
        // Clears any earlier error so a retry does not keep showing a stale message.
        this.ErrorMessage = "";
        this.IsConfigSearchOngoing = true;

        try
        {
            // If we already have a rule for each camera, the config search is unnecessary.
            (var success, QueryData data) = await this.PopulateConfigsAsync(this.Data).ConfigureAwait(true);
            if (!success)
            {
                // Lists the cameras in the current Data whose config has no rule, joined as "Cam
                // A, Cam B" into the localized message.
                string cameras = string.Join(", ", this.Data.Configs.Where(c => !RuleExists(c)).Select(c => c.Camera.Name));
                this.m_logger.LogWarning("Could not find a configuration for these cameras: {Cameras}", cameras);
                this.ErrorMessage = string.Format(CultureInfo.CurrentCulture, Strings.FiltersViewModel_Label_ErrorConfigNotFound, cameras);
                return;
            }

            (success, data) = await this.PopulateThumbnailsAsync(data).ConfigureAwait(true);
            if (!success)
            {
                string cameras = string.Join(", ", this.Data.Configs.Where(c => !ThumbnailExists(c)).Select(c => c.Camera.Name));
                this.m_logger.LogWarning("Could not find a thumbnail for these cameras: {Cameras}", cameras);
                this.ErrorMessage = string.Format(CultureInfo.CurrentCulture, Strings.FiltersViewModel_Label_ErrorThumbnailNotFound, cameras);
                return;
            }

            // Fetched configs and thumbnails reach Data only through the dialog result. If the
            // dialog returns nothing, Data keeps its earlier configs.
            this.ConfigureWithConfigWindow(data.Configs);
        }
        catch (OperationCanceledException)
        {
            // A cancellation that escapes the helpers ends the command quietly without setting an
            // error message.
            this.m_logger.LogInformation("Cancelled config search");
        }
        catch (ServerException se)
        {
            this.m_logger.LogError(se, "Server error");
            // Turns the server's error entries into the text shown to the user.
            this.HandleServerException(se);
        }
        finally
        {
            // Runs on success, early return and exception alike, so the progress display never
            // stays on after the command ends.
            this.IsConfigSearchOngoing = false;
            this.SearchProgress = 0;
        }
    }

    #endregion

    #region Command Methods

    [RelayCommand]
    private void CancelConfigSearch()
    {
        // Cancels the query service's running query. A resulting TaskCanceledException inside a
        // populate helper becomes a false result there.
        this.m_queryService.CancelQuery();
    }

    #endregion

    #region Interface Methods

    /// <inheritdoc/>
    /// <exception cref="ArgumentNullException"> Thrown when ex is null. </exception>
    public void HandleServerException(ServerException ex)
    {
        if (ex == null)
        {
            throw new ArgumentNullException(nameof(ex));
        }

        // Accumulates one line per relevant error entry; the entries are joined by newlines below.
        var s = "";
        if (ex.ErrorData != null)
        {
            // The projection is lazy and runs only when string.Join enumerates it.
            var messages = ex.ErrorData.Select(e =>
            {
                // Error types other than SearchError and MissingData give null, and the Where below
                // removes them. Appending camera names to null yields a non-empty string, though,
                // so those entries are kept when they name cameras.
                var message = e.ErrorType switch
                {
                    ErrorType.SearchError => string.Format(CultureInfo.CurrentCulture, Strings.FiltersViewModel_Label_ErrorSearch),
                    ErrorType.MissingData => string.Format(CultureInfo.CurrentCulture, Strings.FiltersViewModel_Label_ErrorMissingData),
                    _ => null,
                };

                // For example, a SearchError affecting Cam1 and Cam2 produces the search text,
                // then the "for" text, then "Cam1, Cam2".
                if (e.AffectedCameras.Any())
                {
                    IEnumerable<string> cams = e.AffectedCameras.Select(c => c.Name);
                    string affectedCameras = string.Join(", ", cams);
                    message += " " + string.Format(CultureInfo.CurrentCulture, Strings.FiltersViewModel_Label_ErrorFor) + " " + affectedCameras;
                }

                return message;
            }).Where(m => !string.IsNullOrEmpty(m));

            s += string.Join("\n", messages);
        }

        // Falls back to the generic server message when there is no ErrorData or every entry was
        // filtered out.
        if (string.IsNullOrEmpty(s))
        {
            s = string.Format(CultureInfo.CurrentCulture, Strings.FiltersViewModel_Label_ErrorServer);
        }

        this.ErrorMessage = s;
    }

    /// <inheritdoc/>
    public void UpdateProgress(double progress)
    {
        this.m_logger.LogDebug("Received progress {Progress}", progress);
        // Invoke runs synchronously at Background priority. If no dispatcher is available, the
        // update is skipped without error.
        this.m_dispatcherService.Dispatcher?.Invoke(() => this.SearchProgress = progress * 100, DispatcherPriority.Background);
    }

    /// <inheritdoc/>
    /// <exception cref="ArgumentNullException"> Thrown when message is null. </exception>
    public void Receive(SelectedCamerasChangedMessage message)
    {
        if (message == null)
        {
            throw new ArgumentNullException(nameof(message));
        }

        this.m_logger.LogInformation("Received {Message} with cameras {Cameras}", nameof(SelectedCamerasChangedMessage), message.Value);
        // Every selected camera starts with a fresh config holding an empty string, an empty byte
        // array and null, so anything fetched for the previous selection is discarded.
        IEnumerable<CameraConfig> configs = message.Value.Select(c => new CameraConfig(c, "", Array.Empty<byte>(), null));
        // Assigning Data goes through the generated setter, which raises the notifications and
        // runs OnDataChanged.
        this.Data = this.Data with { Configs = configs };
    }

    /// <inheritdoc/>
    /// <exception cref="ArgumentNullException"> Thrown when message is null. </exception>
    public void Receive(SelectedTimesChangedMessage message)
    {
        if (message == null)
        {
            throw new ArgumentNullException(nameof(message));
        }

        // Only when the message carries both times are they taken over; otherwise both are cleared
        // in the else branch.
        if (message.Value is (DateTime startTimeUtc, DateTime endTimeUtc))
        {
            this.m_logger.LogInformation("Received {Message} with times {Times}", nameof(SelectedTimesChangedMessage), message.Value);

            // If the times have changed, then the configs' thumbnails are no longer valid
            IEnumerable<CameraConfig> configs = this.Data.Configs;
            // Only a change of start time clears thumbnails; a change of end time alone keeps
            // them.
            if (startTimeUtc != this.Data.StartTimeUtc)
            {
                configs = this.Data.Configs.Select(c => c with { Thumbnail = null });
            }

            this.Data = this.Data with { StartTimeUtc = startTimeUtc, EndTimeUtc = endTimeUtc, Configs = configs };
        }
        else
        {
            this.m_logger.LogInformation("Received {Message} without times", nameof(SelectedTimesChangedMessage));
            // DateTime.MinValue equals default, so IsTimeValid turns false, the configure command
            // disables and OnDataChanged broadcasts null.
            this.Data = this.Data with { StartTimeUtc = DateTime.MinValue, EndTimeUtc = DateTime.MinValue };
        }
    }

    #endregion

    #region Private Methods

    /// <summary>
    /// Runs after the generated setter has stored the new value, so IsTimeValid already reads the
    /// new times.
    /// </summary>
    partial void OnDataChanged(QueryData value)
    {
        if (DoConfigsHaveRules(value) && this.IsTimeValid)
        {
            // For example, two cameras with rules and both times set send the data, while one
            // camera without a rule sends null so listeners drop the configured search.
            _ = this.Messenger.Send(new SearchConfiguredMessage(value));
            return;
        }

        _ = this.Messenger.Send(new SearchConfiguredMessage(null));
    }

    /// <summary>
    /// Populate every config's Vipoc/RuleEngine with the results from the server.
    /// </summary>
    /// <returns> A task whose result is true if and only if we found a config for each camera. </returns>
    private async Task<(bool success, QueryData data)> PopulateConfigsAsync(QueryData data)
    {
        // Skips the server round trip when every config already has a rule.
        if (DoConfigsHaveRules(data))
        {
            this.m_logger.LogInformation("Configs are already populated");
            return (true, data);
        }

        try
        {
            // Each progress report from the query service is forwarded to UpdateProgress to move
            // the progress bar.
            IReadOnlyCollection<CameraConfig> configs = await this.m_queryService.GetConfigsAsync(this.Data, p => this.UpdateProgress(p.Progress)).ConfigureAwait(true);
            this.m_logger.LogInformation("{NumConfigs} configs populated with {Configs}", configs.Count, configs);
            data = data with { Configs = configs };
            // Success is recomputed on the returned configs. A server answer missing a rule for
            // any camera gives false but still returns the new configs.
            return (DoConfigsHaveRules(data), data);
        }
        catch (TaskCanceledException)
        {
            this.m_logger.LogInformation("Cancelled retrieving configs");
            // On cancellation the input data is returned unchanged along with false.
            return (false, data);
        }
    }

    private async Task<(bool success, QueryData data)> PopulateThumbnailsAsync(QueryData data)
    {
        // Skips fetching when every config already has a thumbnail.
        if (DoConfigsHaveThumbnails(data))
        {
            this.m_logger.LogInformation("Thumbnails already are already populated");
            return (true, data);
        }

        try
        {
            // Cameras are handled one after another, each fetch awaited before the next starts.
            var configs = new List<CameraConfig>();
            foreach (CameraConfig config in data.Configs)
            {
                DateTime? firstRecTime = await this.m_cameraService.GetFirstRecordingTimeUtcInRangeAsync(config.Camera, this.Data.StartTimeUtc, this.Data.EndTimeUtc).ConfigureAwait(true);
                // A camera with no recording in the range gets a null thumbnail, which makes the
                // overall result false.
                byte[]? thumbnail = firstRecTime != null
                    ? await this.m_cameraService.GetThumbnailAsync(config.Camera, firstRecTime.Value, 10000).ConfigureAwait(true)
                    : null;
                configs.Add(config with { Thumbnail = thumbnail });
            }

            // Counts only non-null thumbnails, so the log can show fewer than the number of
            // cameras.
            this.m_logger.LogInformation("{NumThumbnails} thumbnails populated", configs.Count(c => c.Thumbnail != null));
            data = data with { Configs = configs };
            return (DoConfigsHaveThumbnails(data), data);
        }
        catch (TaskCanceledException)
        {
            this.m_logger.LogInformation("Cancelled retrieving thumbnails");
            return (false, data);
        }
    }

    private void ConfigureWithConfigWindow(IEnumerable<CameraConfig> configs)
    {
        this.m_logger.LogInformation("Opening config window");
        // ShowConfigWindow returns the configs chosen in the dialog. An empty result leaves Data
        // as it was.
        IReadOnlyCollection<CameraConfig> filteredConfigs = this.m_dialogService.ShowConfigWindow(configs.ToList());
        if (filteredConfigs.Count > 0)
        {
            this.Data = this.Data with { Configs = filteredConfigs };
        }

        // Application.Current is null outside a running WPF application; otherwise keyboard focus
        // returns to the main window after the dialog.
        if (Application.Current != null)
        {
            _ = Keyboard.Focus(Application.Current.MainWindow);
        }
    }

    /// <summary>
    /// Clears all the hardware configurations from each camera.
    /// </summary>
    private void ClearConfigs()
    {
        this.m_logger.LogDebug("Clearing configs");
        // Resetting the script, byte array and thumbnail makes RuleExists and ThumbnailExists
        // false, so the next configure run fetches both again.
        IEnumerable<CameraConfig> configs = this.Data.Configs.Select(c => c with { ViprocConfig = Array.Empty<byte>(), RuleEngineScript = "", Thumbnail = null });
        this.Data = this.Data with { Configs = configs };
    }

    /// <summary>
    /// Checks whether a rule engine script exists for each config.
    /// </summary>
    /// <exception cref="ArgumentNullException"> Thrown when data is null. </exception>
    public static bool DoConfigsHaveRules(QueryData data)
    {
        // Both checks reject null data before touching Configs.
        if (data == null)
        {
            throw new ArgumentNullException(nameof(data));
        }

        // An empty selection returns false, because All over an empty sequence would be true.
        if (data.Configs.Any())
        {
            // A rule exists when RuleEngineScript is non-empty and ViprocConfig has at least one
            // non-zero byte; an empty byte array counts as all zero.
            return data.Configs.All(RuleExists);
        }

        return false;
    }

    /// <summary>
    /// Checks whether a thumbnail exists for each config.
    /// </summary>
    /// <exception cref="ArgumentNullException"> Thrown when data is null. </exception>
    public static bool DoConfigsHaveThumbnails(QueryData data)
    {
        if (data == null)
        {
            throw new ArgumentNullException(nameof(data));
        }

        if (data.Configs.Any())
        {
            // Same pattern as the rule check: true only when there is at least one config and each
            // has a non-null thumbnail.
            return data.Configs.All(ThumbnailExists);
        }

        return false;
    }

    /// <summary>
    /// Checks whether a rule engine script exists for the config.
    /// </summary>
    private static bool RuleExists(CameraConfig config) => !string.IsNullOrEmpty(config.RuleEngineScript) && !config.ViprocConfig.All(b => b == 0);

    /// <summary>
    /// Checks whether a thumbnail exists for the config.
    /// </summary>
    private static bool ThumbnailExists(CameraConfig config) => config.Thumbnail != null;
    #endregion

    #region Debug

    /// <summary>
    /// Serializes Data anew on each read and is notified whenever Data changes.
    /// </summary>
    public string SerializedFilterData => System.Text.Json.JsonSerializer.Serialize(this.Data);

    public static bool ShowDebug => false;

    [RelayCommand]
    private void DebugRunGc()
    {
        this.m_logger.LogDebug("Running garbage collector");
        // Collects, waits for finalizers, then collects again so that objects released by
        // finalizers are reclaimed as well.
        GC.Collect();
        GC.WaitForPendingFinalizers();
        GC.Collect();
    }

    [RelayCommand]
    private void DebugClearResults()
    {
        this.m_logger.LogDebug("Clearing results");
        // Broadcasts a ClearEventsMessage to whichever recipients are registered for it.
        _ = this.Messenger.Send<ClearEventsMessage>(new());
    }
    #endregion

    #endregion
}
