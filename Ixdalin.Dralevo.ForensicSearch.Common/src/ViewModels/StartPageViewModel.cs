/*
 * Exposes a single bindable command, generated by the toolkit from the RelayCommand method, that
 * asks the injected navigation service to show the camera selection page.
 */
using System.CodeDom.Compiler;
using System.Diagnostics.CodeAnalysis;
using System.Threading.Tasks;

using Ixdalin.Dralevo.ForensicSearch.Common.Services;

using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;

namespace Ixdalin.Dralevo.ForensicSearch.Common.ViewModels;

public partial class StartPageViewModel : ObservableObject
{
    #region Fields

    private readonly INavigationService navigationService;

    #endregion

    #region Constructors

    public StartPageViewModel(INavigationService navigationService)
    {
        this.navigationService = navigationService;
    }

    #endregion

    [RelayCommand]
    private async Task NavigateToCameraSelectionAsync()
    {
        // Passes no parameter and false as the second argument, and awaits the navigation on the
        // captured context.
        await this.navigationService.NavigateAsync<CameraSelectionPageViewModel>(null, false).ConfigureAwait(true);
    }
}
