/*
 * Loads the camera configurations for a forensic query, shows the selected one in a hosted Windows
 * Forms search-config control, and writes edits back to the query data builder. Arriving on the
 * page subscribes to control and builder events, takes the builder's configs, fetches configs for
 * cameras that lack one, fetches thumbnails, and drops and reports every camera without a usable
 * rule or thumbnail. A selection change first saves the control's current state into the old entry
 * and then loads the new entry into the control. Leaving the page unsubscribes, saves, flags
 * configs with an empty rule and cancels any running query.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Drawing;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Ixdalin.Dralevo.Common.Extensions;
using System.Windows.Forms.Integration;
using Ixdalin.Dralevo.ForensicSearch.Common.Exceptions;
using Ixdalin.Dralevo.IvaSearchConfigControl;
using Ixdalin.Dralevo.ForensicSearch.Common.Models;
using Ixdalin.Dralevo.ForensicSearch.Common.Services;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using Microsoft.Extensions.Logging;
using Britetec.VidosLite;
using Ixdalin.Dralevo.ForensicSearch.Common.Translation;

namespace Ixdalin.Dralevo.ForensicSearch.Common.ViewModels
{
    public sealed partial class ConfigPageViewModel : ObservableObject, INavigationAware, IDisposable
    {
        /// <summary>
        /// Reset reads this by the SelectedConfig index. It is rebuilt after each load from the
        /// configs that remain, in list order.
        /// </summary>
        private readonly List<string> ruleEngineScriptBackUpForReset;
        /// <summary>
        /// Created once and used for every camera; the VcaConfig property is the only path for
        /// reading and writing its configuration.
        /// </summary>
        private readonly SearchConfigControl control;
        private ILogger<ConfigPageViewModel> logger;
        private INavigationService navigationService;
        private IQueryDataBuilder queryDataBuilder;
        private ICameraService cameraService;
        private ICameraStatusService statusService;
        private IQueryService queryService;

        public ConfigPageViewModel(
            ILogger<ConfigPageViewModel> logger,
            INavigationService navigationService,
            IQueryDataBuilder queryDataBuilder,
            ICameraService cameraService,
            ICameraStatusService cameraStatusService,
            IQueryService queryService)
        {
            this.logger = logger;
            this.navigationService = navigationService;
            this.queryDataBuilder = queryDataBuilder;
            this.cameraService = cameraService;
            this.statusService = cameraStatusService;
            this.queryService = queryService;
            // A SelectedConfig of -1 means nothing is selected, and every method that indexes
            // Configs returns early on it.
            ruleEngineScriptBackUpForReset = [];
            control = new SearchConfigControl(true);
            configs = [];
            selectedConfig = -1;
            FormsHost = new WindowsFormsHost();
        }

        /// <summary>
        /// Positions in this list are shared by SelectedConfig and ruleEngineScriptBackUpForReset,
        /// so reordering it changes what both refer to.
        /// </summary>
        [ObservableProperty]
        private ObservableCollection<CameraAndConfig> configs;

        /// <summary>
        /// When true, each save copies the control's configuration and rule into every entry, not
        /// just the selected one.
        /// </summary>
        [ObservableProperty]
        private bool applyToAll;

        [ObservableProperty]
        private int selectedConfig;

        [ObservableProperty]
        private bool isLoading;

        /// <summary>
        /// Percent from 0 to 100, scaled from the query service's progress callback.
        /// </summary>
        [ObservableProperty]
        private double progress;

        public WindowsFormsHost FormsHost { get; }

        /// <summary>
        /// Each read builds a new VcaConfiguration from a copy of the control's buffer. Each write
        /// reloads the control, passing the two-letter code of the current UI culture.
        /// </summary>
        private VcaConfiguration VcaConfig
        {
            get => new([.. control.Configuration]);
            set => control.LoadVCAConfig(value.Buffer, Thread.CurrentThread.CurrentUICulture.TwoLetterISOLanguageName);
        }

        public void Dispose()
        {
            // Disposes the control and then the bitmap last assigned to it by SetImage.
            control.Dispose();
            control.VideoImage?.Dispose();
            GC.SuppressFinalize(this);
        }

        public async Task OnNavigatedToAsync(object? args = null)
        {
            // Handlers are added here and removed in OnNavigatedFromAsync, so arrivals and
            // departures must alternate to avoid double subscription.
            control.ConfigurationChanged += OnConfigurationChanged;
            queryDataBuilder.DataChanged += OnDataChanged;

            // Forward navigation stays blocked until a load produces at least one config.
            navigationService.AllowGoForward = false;
            queryDataBuilder.ResetAttributes();
            // ConfigureAwait(true) resumes on the captured context, because the load updates bound
            // properties and the Windows Forms control.
            await LoadConfigsAndThumbnailsAsync().ConfigureAwait(true);

            FormsHost.Child = control;
        }

        /// <summary>
        /// Compares (Config, Camera) pairs in order. When the builder's list differs, it keeps the
        /// existing entries whose camera id appears there, in the builder's order. Example: Configs
        /// [A, B, C] against builder [C, A] gives [C, A] using the current C and A objects, and
        /// selects index 0.
        /// </summary>
        public void OnDataChanged(object? sender, EventArgs e)
        {
            if (!Configs.Select(c => (c.Config, c.Camera)).SequenceEqual(queryDataBuilder.ConfigsWithRule.Select(c => (c.Config, c.Camera))))
            {
                if (queryDataBuilder.ConfigsWithRule.Count < 1)
                {
                    Configs.Clear();
                    return;
                }

                // find configs in list with matching camera ids
                List<CameraAndConfig> selections = [];
                foreach (var config in queryDataBuilder.ConfigsWithRule)
                {
                    CameraAndConfig? c = Configs.FirstOrDefault(q => q.Camera.Id == config.Camera.Id);
                    if (c != null)
                    {
                        selections.Add(c);
                    }
                }

                Configs.Clear();
                Configs.AddRange(selections);
                SelectedConfig = Configs.Count == 0 ? -1 : 0;
            }
        }

        /// <summary>
        /// Handlers are removed first. Saving comes before validation so that the checks see the
        /// control's latest edits.
        /// </summary>
        public Task OnNavigatedFromAsync(bool isBack = false)
        {
            control.ConfigurationChanged -= OnConfigurationChanged;
            queryDataBuilder.DataChanged -= OnDataChanged;

            SaveCurrentCameraConfig();
            ValidateConfigs();
            queryService.CancelQuery();
            return Task.CompletedTask;
        }

        [RelayCommand]
        private void CancelConfigSearch()
        {
            queryService.CancelQuery();
        }

        [RelayCommand]
        private void Clear()
        {
            if (SelectedConfig < 0) return;
            // The record copy changes only the script; the viproc buffer and the thumbnail are
            // kept.
            Configs[SelectedConfig].Config = Configs[SelectedConfig].Config with { RuleEngineScript = string.Empty };
            SetCameraConfig();
        }

        [RelayCommand]
        private void Reset()
        {
            if (SelectedConfig < 0) return;
            // Restores the script captured just after the last load at the same index.
            Configs[SelectedConfig].Config = Configs[SelectedConfig].Config with { RuleEngineScript = ruleEngineScriptBackUpForReset[SelectedConfig] };
            SetCameraConfig();
        }

        /// <summary>
        /// Runs before the field changes, so SaveCurrentCameraConfig still sees the old index and
        /// stores the control's state into the outgoing entry. A negative target skips the save, as
        /// when a load sets -1 before clearing.
        /// </summary>
        partial void OnSelectedConfigChanging(int value)
        {
            if (value < 0) return;
            SaveCurrentCameraConfig();
        }

        /// <summary>
        /// Loads the newly selected entry into the control; for -1, SetCameraConfig returns without
        /// doing anything.
        /// </summary>
        partial void OnSelectedConfigChanged(int value) => SetCameraConfig();

        /// <summary>
        /// Every edit in the control is written through to the selected entry and the builder at
        /// once.
        /// </summary>
        private void OnConfigurationChanged(object? sender, EventArgs e) => SaveCurrentCameraConfig();

        private async Task LoadConfigsAndThumbnailsAsync()
        {
            // A call made while a load is running returns at once instead of running a second
            // load.
            if (IsLoading)
            {
                return;
            }

            Progress = 0.0d;
            IsLoading = true;

            logger.LogDebug("Configuring tasks");
            // Deselecting before clearing means the Changing hook skips saving and the Changed
            // hook loads nothing.
            SelectedConfig = -1;
            Configs.Clear();
            statusService.ClearReports();

            try
            {
                try
                {
                    if (!queryDataBuilder.CanBuild<ForensicConfigQueryData>())
                    {
                        // This early return still passes through the finally block, so IsLoading
                        // is reset.
                        return;
                    }

                    statusService.ClearReports();
                    statusService.AddReports(queryDataBuilder.Cameras);
                    await PopulateConfigsAsync().ConfigureAwait(true);
                    await PopulateThumbnailsAsync().ConfigureAwait(true);
                    // Filled only after both populate steps have removed their entries, so backup
                    // indexes match Configs indexes.
                    ruleEngineScriptBackUpForReset.Clear();
                    ruleEngineScriptBackUpForReset.AddRange(Configs.Select(c => c.Config.RuleEngineScript));

                    if (Configs.Count > 0)
                    {
                        // Going from -1 to 0 makes the Changing hook return early and the Changed
                        // hook load entry 0 into the control.
                        SelectedConfig = 0;
                        queryDataBuilder.SetConfigs(Configs);
                        navigationService.AllowGoForward = Configs.Any();
                    }
                    else
                    {
                        await navigationService.NavigateAsync<ErrorPageViewModel>().ConfigureAwait(true);
                    }
                }
                catch (OperationCanceledException)
                {
                    // After cancellation, whatever Configs holds so far remains and AllowGoForward
                    // stays false.
                    logger.LogInformation("Cancelled config search");
                }
                catch (ServerException e)
                {
                    logger.LogError(e, "Server error");
                    statusService.HandleServerException(e);
                    await navigationService.NavigateAsync<ErrorPageViewModel>().ConfigureAwait(true);
                }
            }
            finally
            {
                IsLoading = false;
            }
        }

        private void SetCameraConfig()
        {
            if (SelectedConfig < 0) return;
            var config = Configs[SelectedConfig];
            // Both arrays are copied before they reach the control and the bitmap.
            VcaConfig = new([.. config.Config.ViprocConfig], config.Config.RuleEngineScript);
            SetImage([.. config.Config.Thumbnail]);
        }

        private void SetImage(byte[] newimage)
        {
            // A null image leaves the control's previous image in place.
            if (newimage != null)
            {
                // The stream is left open because a GDI+ Bitmap needs its source stream for its
                // whole lifetime.
                Bitmap bitmap = new(new MemoryStream(newimage));
                control.VideoImage = bitmap;
            }
        }

        private void SaveCurrentCameraConfig()
        {
            if (SelectedConfig < 0) return;

            // Reads the control once; every assignment below shares that single snapshot.
            var vcaConfig = VcaConfig;
            if (Configs.Count != 0)
            {
                if (ApplyToAll)
                {
                    foreach (var camera in Configs)
                    {
                        // The script tag text has NUL characters trimmed from both ends. A missing
                        // tag gives an empty script, which RuleExists later treats as no rule.
                        camera.Config = camera.Config with { ViprocConfig = vcaConfig.GetViproc().Buffer, RuleEngineScript = vcaConfig.GetScriptTag()?.Text.Trim(['\0']) ?? string.Empty };
                    }
                }
                else
                {
                    Configs[SelectedConfig].Config = Configs[SelectedConfig].Config with { ViprocConfig = vcaConfig.GetViproc().Buffer, RuleEngineScript = vcaConfig.GetScriptTag()?.Text.Trim(['\0']) ?? string.Empty };
                }
            }

            // The builder receives the whole list on every save, including when only one entry
            // changed.
            queryDataBuilder.SetConfigs(Configs);
        }

        /// <summary>
        /// Starts from the builder's configs that already have rules and adds those fetched for
        /// cameras missing rules. Progress callbacks are scaled to percent, so 0.25 becomes 25.
        /// Afterwards it drops entries whose camera has no valid rule.
        /// </summary>
        private async Task PopulateConfigsAsync()
        {
            Configs.AddRange(queryDataBuilder.ConfigsWithRule);

            // Get configs for cameras without existing config
            ForensicConfigQueryData queryData = queryDataBuilder.Build<ForensicConfigQueryData>() with { Cameras = [.. queryDataBuilder.CamerasMissingRules] };
            if (queryData.Cameras.Count > 0)
            {
                foreach (var config in await queryService.GetConfigsAsync(queryData, p => Progress = p.Progress * 100).ConfigureAwait(true))
                {
                    Configs.Add(config);
                }
            }

            // remove configs that don't have a config
            foreach (var q in ValidateRules())
            {
                Configs.Remove(q);
            }

            logger.LogInformation("{NumConfigs} configs populated with {Configs}", Configs.Count, Configs);
        }

        private async Task PopulateThumbnailsAsync()
        {
            // Only entries with a null thumbnail are fetched, one camera after another. A camera
            // with no recording in the builder's time range keeps a null thumbnail and is removed
            // below.
            List<CameraAndConfig> configsWithoutThumbnail = [.. Configs.Where(c => c.Config.Thumbnail == null)];
            foreach (var config in configsWithoutThumbnail)
            {
                Camera camera = config.Camera;
                DateTime? firstRecordingTimeUtc = await cameraService.GetFirstRecordingTimeUtcInRangeAsync(camera, queryDataBuilder.StartTimeUtc, queryDataBuilder.EndTimeUtc).ConfigureAwait(true);
                byte[]? thumbnail = firstRecordingTimeUtc.HasValue ? await cameraService.GetThumbnailAsync(camera, firstRecordingTimeUtc.Value).ConfigureAwait(true) : null;
                config.Config = config.Config with { Thumbnail = thumbnail };
            }

            // remove configs that don't have a thumbnail
            foreach (var c in ValidateThumbnails())
            {
                Configs.Remove(c);
            }

            logger.LogInformation("{NumThumbnails} thumbnails populated", Configs.Count);
        }

        /// <summary>
        /// Flags entries without a valid rule but does not remove them. A camera already in the
        /// Error state keeps its earlier message.
        /// </summary>
        private void ValidateConfigs()
        {
            // if config from camera doesn't have rule or config is empty, mark with error
            List<CameraAndConfig>? noRuleConfigFromCamera = [.. Configs.Where(c => !RuleExists(c.Config))];
            if (noRuleConfigFromCamera.Count > 0)
            {
                foreach (CameraAndConfig config in noRuleConfigFromCamera)
                {
                    // A camera without a report leaves report null. Its status then differs from
                    // Error, so a new error report is added.
                    statusService.CameraReports.TryGetValue(config.Camera, out var report);
                    if (report?.Status != CameraStatus.Error)
                        statusService.UpdateReport(config.Camera, CameraStatus.Error, string.Format(CultureInfo.CurrentCulture, Strings.ConfigPageViewModel_Label_ErrorConfigEmpty));
                }

                var cameraString = string.Join(", ", noRuleConfigFromCamera.Select(c => c.Camera.Name));
                logger.LogWarning("Configuration is empty for these cameras: {Cameras}", cameraString);
            }
        }

        /// <summary>
        /// Iterates the builder's cameras, not Configs, so a camera with no entry at all is also
        /// reported. Cameras are matched with ==, unlike the id match in OnDataChanged. Only the
        /// first entry per camera decides, but all entries for a failing camera are returned for
        /// removal.
        /// </summary>
        private List<CameraAndConfig> ValidateRules()
        {
            // if there is a camera that doesn't have a config, mark with error
            List<Camera>? camerasMissingRules = [.. queryDataBuilder.Cameras.Where(cam =>
            {
                CameraAndConfig? config = Configs.FirstOrDefault(c => c.Camera == cam);
                return config == null || !RuleExists(config.Config);
            })];
            if (camerasMissingRules.Count > 0)
            {
                foreach (Camera camera in camerasMissingRules)
                {
                    statusService.UpdateReport(camera, CameraStatus.Error, string.Format(CultureInfo.CurrentCulture, Strings.ConfigPageViewModel_Label_ErrorConfigNotFound));
                }

                string cameraString = string.Join(", ", camerasMissingRules.Select(c => c.Name));
                logger.LogWarning("Could not find a configuration for these cameras: {Cameras}", cameraString);
            }

            return [.. Configs.Where(c => camerasMissingRules.Contains(c.Camera))];
        }

        private List<CameraAndConfig> ValidateThumbnails()
        {
            // Reports each entry whose thumbnail is still null and returns those entries for
            // removal.
            List<CameraAndConfig>? configsMissingThumbnail = [.. Configs.Where(c => !ThumbnailExists(c.Config))];
            if (configsMissingThumbnail.Count > 0)
            {
                foreach (CameraAndConfig config in configsMissingThumbnail)
                {
                    statusService.UpdateReport(config.Camera, CameraStatus.Error, string.Format(CultureInfo.CurrentCulture, Strings.ConfigPageViewModel_Label_ErrorThumbnailNotFound));
                }

                var cameraString = string.Join(", ", configsMissingThumbnail.Select(c => c.Camera.Name));
                logger.LogWarning("Could not find a thumbnail for these cameras: {Cameras}", cameraString);
            }

            return configsMissingThumbnail;
        }

        /// <summary>
        /// Needs a non-empty script, a viproc buffer with at least one non-zero byte, and the
        /// case-sensitive substring "Task" in the script. An empty buffer fails because All is true
        /// on an empty sequence. A script "Task" with an all-zero buffer also returns false.
        /// </summary>
        private static bool RuleExists(CameraConfig config)
        {
            if (!string.IsNullOrEmpty(config.RuleEngineScript))
            {
                if (!config.ViprocConfig.All(b => b == 0))
                {
                    return config.RuleEngineScript.Contains("Task");
                }
            }
            return false;
        }

        private static bool ThumbnailExists(CameraConfig config) => config.Thumbnail != null;
    }
}
