/*
 * Drives the main report page: it turns messenger broadcasts into connection and server status
 * text, mirrors the navigation service's back/forward state for binding, and locks or unlocks the
 * report view as users log in and out. The constructor hooks navigation events and registers for
 * both message types, so the Receive handlers run only after every field is set. On a login by the
 * same or first user, the camera query is cut down to the cameras still available; on a different
 * user, it navigates to the start page and resets the query. Commands handle confirmed exit,
 * admin-only settings access and back/forward navigation.
 */
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.Globalization;
using System.Linq;
using System.Security.Principal;
using Ixdalin.Dralevo.ForensicSearch.Common.Messages;
using Ixdalin.Dralevo.ForensicSearch.Common.Models;
using Ixdalin.Dralevo.ForensicSearch.Common.Services;
using Ixdalin.Dralevo.ForensicSearch.Common.Translation;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using CommunityToolkit.Mvvm.Messaging;
using Microsoft.Extensions.Logging;
using Microsoft.Extensions.Options;

namespace Ixdalin.Dralevo.ForensicSearch.Common.ViewModels;

public sealed partial class ReportPageViewModel : ObservableValidator, IRecipient<ConnectionStatusChangedMessage>, IRecipient<LoginChangedMessage>
{
    private readonly IMessenger messenger;
    private readonly ILogger<ReportPageViewModel> logger;
    private readonly IDialogService dialogService;
    private readonly INavigationService navigationService;
    private readonly ICameraService cameraService;
    private readonly IUserService userService;
    private readonly IQueryDataBuilder queryDataBuilder;
    private readonly IDispatcherService dispatcherService;
    private readonly ICameraStatusService cameraStatusService;
    /// <summary>
    /// Empty until the first login or logout message arrives; HandleLoginAsync treats empty like
    /// the same user, so the first login keeps the existing query instead of resetting it.
    /// </summary>
    private string lastLoggedInUser = string.Empty;

    [ObservableProperty]
    private bool isAnyConnectionConnected;
    [ObservableProperty]
    private string connectionCountMessage = string.Empty;
    [ObservableProperty]
    private string connectionStatusMessage = Strings.ReportPageViewModel_ToolTip_NoData;
    [ObservableProperty]
    private bool isFssRunning;
    [ObservableProperty]
    private string fssStatusMessage = Strings.ReportPageViewModel_ToolTip_NoData;
    [ObservableProperty]
    [NotifyPropertyChangedFor(nameof(CanGoBack), nameof(CanGoForward), nameof(AllowGoForward))]
    private NavigationPage currentPage;
    [ObservableProperty]
    private bool reportViewIsLocked = true;

    /// <summary>
    /// Exit writes this key into the application properties just before calling Shutdown, so the
    /// flag is already set while shutdown runs.
    /// </summary>
    public const string IsShuttingDownKey = "IsShuttingDown";

    [SuppressMessage("Startup", "CA2007:Consider calling ConfigureAwait on the awaited task", Justification = "CA2007 Deactivated for tasks are used in the view with WPF interfaces")]
    public ReportPageViewModel(ILogger<ReportPageViewModel> logger, IOptions<AppSettings> options, IMessenger messenger, IDialogService dialogService, INavigationService navigationService,
                                ICameraService cameraService, IUserService userService, IQueryDataBuilder queryDataBuilder, IDispatcherService dispatcherService,
                                ICameraStatusService cameraStatusService, ISideMenuViewModel sideMenuViewModel)
    {
        this.messenger = messenger;
        this.logger = logger;
        this.dialogService = dialogService;
        this.navigationService = navigationService;
        this.cameraService = cameraService;
        this.userService = userService;
        this.queryDataBuilder = queryDataBuilder;
        this.dispatcherService = dispatcherService;
        this.cameraStatusService = cameraStatusService;
        // A null options argument throws here, after the services above have already been
        // assigned.
        FeatureManagement = options?.Value.FeatureManagement ?? throw new System.ArgumentNullException(nameof(options));
        SideMenuViewModel = sideMenuViewModel;
        // Activated here and deactivated only in the finalizer, so the side menu stays active for
        // this instance's whole lifetime.
        SideMenuViewModel.IsActive = true;
        // Computed once at construction; ConfigureFsc checks again each time it runs.
        IsUserAdmin = CheckOSAdmin();
        // Setting CurrentPage also raises change notifications for CanGoBack, CanGoForward and
        // AllowGoForward.
        navigationService.Navigating += (_, args) => CurrentPage = args.ToPage;
        // Makes the forward command read AllowGoForward again, because the command cannot see when
        // the navigation history changes.
        navigationService.Updated += (_, _) => GoForwardCommand.NotifyCanExecuteChanged();
        // Registers for both IRecipient interfaces at once; it comes last so no message reaches a
        // half-built instance.
        messenger.RegisterAll(this);
    }

    ~ReportPageViewModel()
    {
        SideMenuViewModel.IsActive = false;
    }

    public FeatureManagement FeatureManagement { get; }

    public bool IsUserAdmin { get; }

    public ISideMenuViewModel SideMenuViewModel { get; }

    public bool CanGoForward => navigationService.CanGoForward;

    public bool CanGoBack => navigationService.CanGoBack;

    public bool AllowGoForward => navigationService.AllowGoForward;

    /// <summary>
    /// Example: connections {A: true, B: false} produce a tooltip with one connected line and one
    /// disconnected line, the count text "(1/2)" and IsAnyConnectionConnected set to true.
    /// </summary>
    public void Receive(ConnectionStatusChangedMessage message)
    {
        if (message is null)
        {
            throw new System.ArgumentNullException(nameof(message));
        }

        var connectionStatus = new List<string>();
        // Each key is a connection label placed into the formatted tooltip line; the value is true
        // when that connection is up.
        foreach (var status in message.Value.ConnectionsStatus)
        {
            string statusMessage;
            if (status.Value)
            {
                statusMessage = string.Format(CultureInfo.CurrentCulture, Strings.ReportPageViewModel_ToolTip_ConnectionConnected, status.Key);
            }
            else
            {
                statusMessage = string.Format(CultureInfo.CurrentCulture, Strings.ReportPageViewModel_ToolTip_ConnectionDisconnected, status.Key);
            }

            connectionStatus.Add(statusMessage);
        }

        // An empty status collection yields an empty string, which replaces the initial no-data
        // tooltip.
        ConnectionStatusMessage = string.Join(System.Environment.NewLine, connectionStatus);
        logger.LogDebug($"Received connection status change message: {{Message}}", connectionStatus);

        ConnectionCountMessage = $"({message.Value.ConnectedConnectionsCount}/{message.Value.AllConnectionsCount})";
        IsAnyConnectionConnected = message.Value.ConnectedConnectionsCount > 0;
        // Any status message marks the server as running, whatever the connection counts are.
        IsFssRunning = true;
        FssStatusMessage = Strings.ReportPageViewModel_ToolTip_FssAvailable;
    }

    [SuppressMessage("Startup", "CA2007:Consider calling ConfigureAwait on the awaited task", Justification = "CA2007 Deactivated for tasks are used in the view with WPF interfaces")]
    public void Receive(LoginChangedMessage message)
    {
        // A message with an empty user name is dropped, so neither the login nor the logout
        // handling runs for it.
        if (message is null || string.IsNullOrEmpty(message.UserName))
        {
            return;
        }

        // Runs the handling through the dispatcher at Background priority, because it sets bound
        // properties, shows dialogs and navigates.
        dispatcherService.Invoke(async () =>
        {
            logger.LogInformation($"Login Changed message received: {{Action}}, {{User}}", message.ActionName, message.UserName);
            if (message.ActionName == State.Login)
            {
                await HandleLoginAsync(message.UserName).ConfigureAwait(true);
            }

            // Login and logout are checked separately; any other action name does nothing.
            if (message.ActionName == State.Logout)
            {
                HandleLogout(message.UserName);
            }
        }, System.Windows.Threading.DispatcherPriority.Background);
    }

    [RelayCommand]
    private void Exit()
    {
        logger.LogDebug($"Exiting application");
        if (dialogService.ShowConfirmationDialog(Strings.ReportPageViewModel_Dialog_Exit, Strings.ReportPageViewModel_Dialog_AreYouSure))
        {
            System.Windows.Application.Current.Properties[IsShuttingDownKey] = true;
            System.Windows.Application.Current.Shutdown();
        }
    }

    [RelayCommand]
    private void ConfigureFsc()
    {
        // Admin rights are checked at click time rather than read from the cached IsUserAdmin
        // value.
        if (!CheckOSAdmin())
        {
            logger.LogWarning($"Unautorized access attempt to FSC settings");
            dialogService.ShowAlert("Access Denied", "You do not have permission to access this settings.");
            return;
        }

        logger.LogDebug($"Opening settings window");
        dialogService.ShowSettingsWindow();
    }

    /// <summary>
    /// Enabled from AllowGoForward; the Updated handler in the constructor refreshes this state.
    /// </summary>
    [RelayCommand(CanExecute = nameof(AllowGoForward))]
    private async System.Threading.Tasks.Task GoForwardAsync()
    {
        await navigationService.GoForwardAsync().ConfigureAwait(true);
    }

    [RelayCommand]
    private async System.Threading.Tasks.Task GoBackAsync()
    {
        await navigationService.GoBackAsync().ConfigureAwait(true);
    }

    [SuppressMessage("Startup", "CA2007:Consider calling ConfigureAwait on the awaited task", Justification = "CA2007 Deactivated for tasks are used in the view with WPF interfaces")]
    private async System.Threading.Tasks.Task HandleLoginAsync(string userName)
    {
        // Either a first login or the same user again, for example after a logout: the query is
        // kept but pruned. A different user takes the else branch.
        if (string.IsNullOrEmpty(lastLoggedInUser) || userName == lastLoggedInUser)
        {
            var availableCameras = await cameraService.GetCamerasFlatAsync(Manufacturer.Ixdalin, MetadataType.Vcd).ConfigureAwait(true);
            var cameras = queryDataBuilder.Cameras;
            // Example: the query holds A, B and C and the service returns A and C; cameraDiff is
            // [B], B's report is removed, the query becomes [A, C] and the alert names B. Contains
            // uses the camera type's equality.
            var cameraDiff = cameras.Where(c => !availableCameras.Contains(c)).ToList();
            foreach (var camera in cameraDiff)
            {
                cameraStatusService.RemoveReport(camera);
            }

            var newCameraQuery = cameras.Where(c => availableCameras.Contains(c)).ToList(); // Filter out lost cameras from query
            queryDataBuilder.SetCameras(newCameraQuery);
            if (cameraDiff.Count > 0)
            {
                var names = string.Join(", ", cameraDiff.Select(camera => camera.Name));
                dialogService.ShowAlert(Strings.ReportPage_Title_CamerasNotAvailable, string.Format(CultureInfo.CurrentCulture, Strings.ReportPage_Text_CamerasNotAvailable, names));
                // This only runs when some cameras were dropped: after the alert, if the results
                // page is showing, navigation moves to the start page.
                if (CurrentPage.Equals(NavigationPage.ForensicSearchResultsPage))
                {
                    await navigationService.NavigateAsync<StartPageViewModel>().ConfigureAwait(true);
                }
            }

            ReportViewIsLocked = false;
        }
        else if (userName != lastLoggedInUser)
        {
            // The move to the start page happens before the query is reset, so the reset comes
            // after navigation has finished.
            await navigationService.NavigateAsync<StartPageViewModel>().ConfigureAwait(true);
            queryDataBuilder.Reset();
            ReportViewIsLocked = false;
        }

        // Updated on every login path, so the next login compares against this user.
        lastLoggedInUser = userName;
    }

    private void HandleLogout(string userName)
    {
        // Locks the view and records the user, so a later login by the same user keeps the query,
        // while a different user triggers a reset.
        ReportViewIsLocked = true;
        lastLoggedInUser = userName;
    }

    private static bool CheckOSAdmin()
    {
        // The identity is disposed when the method returns; the result is true only when the
        // current Windows account is in the built-in Administrators role.
        using var identity = WindowsIdentity.GetCurrent();
        var principal = new WindowsPrincipal(identity);
        return principal.IsInRole(WindowsBuiltInRole.Administrator);
    }
}
