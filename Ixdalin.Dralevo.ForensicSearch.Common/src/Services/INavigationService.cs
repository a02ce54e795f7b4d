namespace Ixdalin.Dralevo.ForensicSearch.Common.Services;

/// <summary>Service for navigation</summary>
public interface INavigationService
{
    /// <summary>Event that is called before navigation occurs</summary>
    event EventHandler<NavigationEventArgs>? Navigating;

    /// <summary>Event that is called after navigation occurs</summary>
    event EventHandler<NavigationEventArgs>? Navigated;

    /// <summary>Event that is called after the back stack is changed</summary>
    event EventHandler? Updated;

    /// <summary>True if going back is possible</summary>
    bool CanGoBack { get; }

    /// <summary>True if going forward is possible</summary>
    bool CanGoForward { get; }

    /// <summary>True if allowed to go forward</summary>
    bool AllowGoForward { get; set; }

    /// <summary>Goes back one level in the back stack, navigating to the referenced view model</summary>
    /// <returns>Task to wait on</returns>
    /// <exception cref="InvalidOperationException">if no back stack item exists</exception>
    Task GoBackAsync();

    /// <summary>Goes forward one level in the back stack, navigating to the referenced view model</summary>
    /// <returns>Task to wait on</returns>
    /// <exception cref="InvalidOperationException">if no forward stack item exists</exception>
    Task GoForwardAsync();

    /// <summary>Navigates to the view model of type <typeparamref name="T" />, creating and updating it as necessary</summary>
    /// <typeparam name="T">Type of view model to navigate to</typeparam>
    /// <param name="args">Arguments to use as input for navigation</param>
    /// <param name="isBack">True if navigating back</param>
    /// <returns>Task to wait on</returns>
    /// <exception cref="NotSupportedException">if <paramref name="args" /> type cannot be passed to desired viewmodel</exception>
    Task NavigateAsync<T>(object? args = null, bool isBack = false);
}
