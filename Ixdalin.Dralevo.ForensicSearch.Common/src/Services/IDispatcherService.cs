using System.Windows.Threading;

namespace Ixdalin.Dralevo.ForensicSearch.Common.Services;

/// <summary>Service that runs work on the UI thread</summary>
public interface IDispatcherService
{
    /// <summary>Runs an action on the UI thread and waits for it</summary>
    /// <param name="action">Action to run</param>
    /// <param name="priority">Priority to run it at</param>
    void Invoke(Action action, DispatcherPriority priority);

    /// <summary>Runs an asynchronous action on the UI thread</summary>
    /// <param name="action">Action to run</param>
    /// <param name="priority">Priority to run it at</param>
    /// <returns>Task that completes when the action has completed</returns>
    Task InvokeAsync(Func<Task> action, DispatcherPriority priority);
}
