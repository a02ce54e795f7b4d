namespace Ixdalin.Dralevo.ForensicSearch.Common.ViewModels;

/// <summary>Interface to let a view model be aware of being navigated to / from</summary>
public interface INavigationAware
{
    /// <summary>Called when navigated to this view model from another</summary>
    /// <param name="args">Arguments to use as input for navigation</param>
    /// <returns>Task to wait on</returns>
    Task OnNavigatedToAsync(object? args = null);

    /// <summary>Called when navigated from this view model to another</summary>
    /// <param name="isBack">True if navigating back</param>
    /// <returns>Task to wait on</returns>
    Task OnNavigatedFromAsync(bool isBack = false);
}
