/*
 * Runs a forensic event search whenever the page is navigated to, and streams the results to the
 * results and details view models. GenerateReportAsync picks the query type, resets the camera
 * reports and runs either the attribute search or the IVA search through the query service. Found
 * events and search state reach other components only as messenger messages, and the foundEvents
 * counter decides whether the error page follows. Leaving the page cancels the query and resets
 * the flags and progress for the next visit.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Ixdalin.Dralevo.Common.Extensions;
using Ixdalin.Dralevo.ForensicSearch.Common.Exceptions;
using Ixdalin.Dralevo.ForensicSearch.Common.Messages;
using Ixdalin.Dralevo.ForensicSearch.Common.Models;
using Ixdalin.Dralevo.ForensicSearch.Common.Services;
using Ixdalin.Dralevo.ForensicSearch.Common.Translation;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Messaging;
using Microsoft.Extensions.Logging;

namespace Ixdalin.Dralevo.ForensicSearch.Common.ViewModels;

public sealed partial class ResultPageViewModel : ObservableRecipient, INavigationAware
{
    private readonly ILogger<ResultPageViewModel> logger;
    private readonly INavigationService navigationService;
    private readonly IQueryDataBuilder queryDataBuilder;
    private readonly IQueryService queryService;
    private readonly ICameraStatusService cameraStatusService;

    [ObservableProperty]
    private bool isReady;

    /// <summary>
    /// Counts the events of the current search only. It is reset to 0 before each search and then
    /// replaced by the final total. A value of 0 after a search that was not cancelled opens the
    /// error page.
    /// </summary>
    private int foundEvents = 0;

    public ResultPageViewModel(
        ILogger<ResultPageViewModel> logger,
        IMessenger messenger,
        INavigationService navigationService,
        IQueryDataBuilder queryDataBuilder,
        IQueryService queryService,
        ICameraStatusService cameraStatusService,
        IResultsViewModel resultsViewModel,
        IDetailsViewModel detailsViewModel) : base(messenger)
    {
        this.logger = logger;
        this.navigationService = navigationService;
        this.queryDataBuilder = queryDataBuilder;
        this.queryService = queryService;
        this.cameraStatusService = cameraStatusService;
        this.ResultsViewModel = resultsViewModel;
        this.DetailsViewModel = detailsViewModel;
    }

    public IResultsViewModel ResultsViewModel { get; }

    public IDetailsViewModel DetailsViewModel { get; }

    /// <summary>
    /// Both child view models are activated before the search starts, so they are already active
    /// when the search messages go out.
    /// </summary>
    public async Task OnNavigatedToAsync(object? args = null)
    {
        this.ResultsViewModel.IsActive = true;
        this.DetailsViewModel.IsActive = true;
        await this.GenerateReportAsync().ConfigureAwait(true);
    }

    /// <summary>
    /// Cancelling here makes the running search throw a cancellation exception. GenerateReportAsync
    /// catches it and records the search as cancelled, so leaving the page never opens the error
    /// page.
    /// </summary>
    public Task OnNavigatedFromAsync(bool isBack = false)
    {
        this.queryService.CancelQuery();
        this.ResultsViewModel.IsActive = false;
        this.DetailsViewModel.IsActive = false;
        this.IsReady = false;
        this.ResultsViewModel.Progress = 0.0;
        return Task.CompletedTask;
    }

    private async Task GenerateReportAsync()
    {
        IQueryData query;
        // If the builder can build both query types, the attribute query wins. If it can build
        // neither, the error page opens before any search message is sent.
        if (this.queryDataBuilder.CanBuild<DatabaseAttributeQueryData>())
        {
            query = this.queryDataBuilder.Build<DatabaseAttributeQueryData>();
        }
        else if (this.queryDataBuilder.CanBuild<ForensicIvaQueryData>())
        {
            query = this.queryDataBuilder.Build<ForensicIvaQueryData>();
        }
        else
        {
            await this.navigationService.NavigateAsync<ErrorPageViewModel>().ConfigureAwait(true);
            return;
        }

        // The ongoing flag is raised only once a query exists, and the finally block below lowers
        // it again. Clearing the events first keeps results from an earlier search out of this
        // one.
        this.Messenger.Send(new IvaSearchOngoingMessage(true));
        this.Messenger.Send(new ClearEventsMessage());
        this.IsReady = true;
        this.foundEvents = 0;
        var cancelled = false;

        try
        {
            // Resetting the camera reports here makes the Pending check and the all-error check
            // below depend on this query alone.
            this.cameraStatusService.ResetCameraStatus(query.Cameras);
            switch (query)
            {
                case DatabaseAttributeQueryData attributeQueryData:
                    await this.RunAttributeSearchAsync(attributeQueryData).ConfigureAwait(true);
                    break;
                case ForensicIvaQueryData ivaQueryData:
                    await this.RunIvaSearchAsync(ivaQueryData).ConfigureAwait(true);
                    break;
                default:
                    // Any other query type returns at once, and the finally block still runs.
                    return;
            }
        }
        catch (Exception e) when (e is TaskCanceledException or OperationCanceledException)
        {
            this.logger.LogInformation("Cancelled iva search");
            cancelled = true;
            return;
        }
        catch (ServerException e)
        {
            this.logger.LogError(e, "Server error");
            this.cameraStatusService.HandleServerException(e);
        }
        finally
        {
            // Cameras still Pending after the search are marked Working with a zero-results label.
            // For example, with cameras A and B where only A reported an error, B becomes Working
            // with a count of 0.
            foreach (var camera in query.Cameras)
            {
                if (this.cameraStatusService.CameraReports.TryGetValue(
                        camera, out var cameraReport) &&
                    cameraReport.Status == CameraStatus.Pending)
                {
                    var nResults = string.Format(
                        System.Globalization.CultureInfo.CurrentCulture,
                        Strings.ResultPageViewModel_Label_ResultsFound,
                        0);
                    this.cameraStatusService.UpdateReport(camera, CameraStatus.Working, nResults);
                }
            }

            // Unless the search was cancelled, the error page opens when every camera failed or
            // nothing was found. foundEvents was reset before the search, so an earlier search
            // does not count.
            if (!cancelled && (this.cameraStatusService.IsAllCameraStatusError || this.foundEvents == 0))
            {
                await this.navigationService.NavigateAsync<ErrorPageViewModel>().ConfigureAwait(true);
            }

            this.Messenger.Send(new IvaSearchOngoingMessage(false));
        }
    }

    private async Task RunIvaSearchAsync(ForensicIvaQueryData queryData)
    {
        // The set records every event already sent as an intermediate batch, so the final message
        // carries only the rest. The finished flag drops any intermediate callback that arrives
        // after the call has returned.
        var alreadySentIvaEvents = new HashSet<IvaEvent>();
        var finished = false;
        var events = await this.queryService.GetIvaEventsAsync(
            queryData,
            intermediateEvents =>
            {
                if (finished) return;

                alreadySentIvaEvents.AddRange(intermediateEvents);
                this.foundEvents += intermediateEvents.Count();
                this.Messenger.Send(new NewEventsMessage(intermediateEvents));
            },
            progressEvent => { this.ResultsViewModel.Progress = progressEvent.Progress * 100.0; }).ConfigureAwait(true);

        finished = true;
        // The running count from the callbacks is replaced by the total from the query service.
        this.foundEvents = events.Count;
        this.logger.LogInformation(
            "Finished IVA search, sent {Already}, Total {Total}",
            alreadySentIvaEvents.Count,
            this.foundEvents);
        // With 10 events in total and 6 already sent, this message carries the other 4. The filter
        // depends on how IvaEvent defines equality in the HashSet.
        var remainder = events.Where(ivaEvent => !alreadySentIvaEvents.Contains(ivaEvent));
        this.Messenger.Send(new NewEventsMessage(remainder));
    }

    /// <summary>
    /// This search has no intermediate callback, so all of its events go out in a single message
    /// after the query finishes.
    /// </summary>
    private async Task RunAttributeSearchAsync(DatabaseAttributeQueryData queryData)
    {
        var events = await this.queryService.GetIvaEventsAsync(
            queryData,
            progressEvent => this.ResultsViewModel.Progress =
                                        progressEvent.Progress * 100.0).ConfigureAwait(true);

        this.foundEvents = events.Count;
        this.logger.LogInformation("Finished Attribute search, Total {Total}", this.foundEvents);

        this.Messenger.Send(new NewEventsMessage(events));
    }
}
