/*
 * Drives report generation. A SearchConfiguredMessage stores the query data and enables the
 * generate command. That command clears earlier events and the error text, then streams each event
 * from the query service out as a NewEventMessage while forwarding progress updates. Cancellation
 * is only logged, server errors go to the error service, and the finally block resets the progress
 * state on every exit.
 */
using System;
using System.Threading.Tasks;
using Ixdalin.Dralevo.ForensicSearch.Common.Exceptions;
using Ixdalin.Dralevo.ForensicSearch.Common.Messages;
using Ixdalin.Dralevo.ForensicSearch.Common.Models;
using Ixdalin.Dralevo.ForensicSearch.Common.Services;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using CommunityToolkit.Mvvm.Messaging;
using Microsoft.Extensions.Logging;

namespace Ixdalin.Dralevo.ForensicSearch.Common.ViewModels;

public partial class ReportPageViewModel : ObservableValidator, IRecipient<SearchConfiguredMessage>
{
	private readonly IMessenger m_messenger;
	private readonly ILogger<ReportPageViewModel> m_logger;
	private readonly IQueryService m_queryService;
	private readonly IErrorService m_errorService;
	private QueryData? m_queryData;

	public ReportPageViewModel(
		ILogger<ReportPageViewModel> logger,
		IMessenger messenger,
		IQueryService queryService,
		IErrorService errorService,
		ISearchProgressService searchProgressService,
		IDetailsViewModel detailsViewModel,
		IFiltersViewModel filtersViewModel,
		IResultsViewModel resultsViewModel
	)
	{
		m_messenger = messenger;
		m_logger = logger;
		m_queryService = queryService;
		m_errorService = errorService;

		SearchProgressService = searchProgressService;
		DetailsViewModel = detailsViewModel;
		FiltersViewModel = filtersViewModel;
		ResultsViewModel = resultsViewModel;
		DetailsViewModel.IsActive = true;
		FiltersViewModel.IsActive = true;
		ResultsViewModel.IsActive = true;

		// Without this registration Receive is never called, so the generate command never becomes
		// executable.
		messenger.Register<SearchConfiguredMessage>(this);
	}
	~ReportPageViewModel()
	{
		DetailsViewModel.IsActive = false;
		FiltersViewModel.IsActive = false;
		ResultsViewModel.IsActive = false;
	}

	public IDetailsViewModel DetailsViewModel { get; }

	public IFiltersViewModel FiltersViewModel { get; }

	public IResultsViewModel ResultsViewModel { get; }

	public ISearchProgressService SearchProgressService { get; }

	/// <summary>
	/// Stays false until a SearchConfiguredMessage with a non-null value arrives.
	/// </summary>
	private bool CanGenerateReport => m_queryData != null;

	[RelayCommand(CanExecute = nameof(CanGenerateReport))]
	private async Task GenerateReportAsync()
	{
		// Guards direct calls that skip the command's CanExecute check.
		if (m_queryData == null) throw new InvalidOperationException("QueryData has to be set");
		m_messenger.Send(new ClearEventsMessage());
		m_errorService.ErrorMessage = "";
		SearchProgressService.IsIvaSearchOngoing = true;
		try
		{
			// ConfigureAwait(true) resumes on the captured context, so the catch and finally
			// updates run there.
			await m_queryService
					.GetIvaEventsAsync(
						m_queryData,
						ivaEvent => m_messenger.Send(new NewEventMessage(ivaEvent)),
						progressEvent => SearchProgressService.UpdateProgress(progressEvent.Progress)
					)
					.ConfigureAwait(true);
		}
		catch (Exception e) when (e is TaskCanceledException or OperationCanceledException)
		{
			m_logger.LogInformation("Cancelled iva search");
		}
		catch (ServerException e)
		{
			m_logger.LogError(e, "Server error");
			m_errorService.HandleServerException(e);
		}
		finally
		{
			SearchProgressService.IsIvaSearchOngoing = false;
			// Progress returns to 0 so the next run starts from zero.
			SearchProgressService.UpdateProgress(0);
		}
	}

	[RelayCommand]
	private void CancelIvaSearch()
	{
		m_queryService.CancelQuery();
	}

	public void Receive(SearchConfiguredMessage message)
	{
		if (message is null)
		{
			throw new ArgumentNullException(nameof(message));
		}

		m_queryData = message.Value;
		// Makes bound controls re-query CanGenerateReport after the query data changes.
		GenerateReportCommand.NotifyCanExecuteChanged();
	}
}
