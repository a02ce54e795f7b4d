/*
 * Runs work on the current application's dispatcher at the given priority, blocking or
 * asynchronously.
 */
using System.Windows;
using System.Windows.Threading;
using Ixdalin.Dralevo.ForensicSearch.Common.Services;

namespace Ixdalin.Dralevo.ForensicSearch.Client;

/// <summary>Runs work on the application's UI thread.</summary>
public sealed class WpfDispatcherService : IDispatcherService
{
    public void Invoke(Action action, DispatcherPriority priority) => Application.Current.Dispatcher.Invoke(action, priority);

    /// <summary>
    /// InvokeAsync yields a task of the inner task; Unwrap completes when the inner work finishes.
    /// </summary>
    public Task InvokeAsync(Func<Task> action, DispatcherPriority priority) =>
        Application.Current.Dispatcher.InvokeAsync(action, priority).Task.Unwrap();
}
