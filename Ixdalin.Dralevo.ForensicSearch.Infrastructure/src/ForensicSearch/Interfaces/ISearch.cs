using Ixdalin.Dralevo.ForensicSearch.Common.Models;

namespace Ixdalin.Dralevo.ForensicSearch.Infrastructure.ForensicSearch.Interfaces;

/// <summary>
/// One search run on the forensic search server; results of type <typeparamref name="T"/> and
/// progress arrive through the events while StartAsync runs.
/// </summary>
public interface ISearch<T> : IDisposable
{
    event Action<T> ResultReceived;

    event Action<double> ProgressReceived;

    Task StartAsync(Uri recordingUrl, DateTime startTimeUtc, DateTime endTimeUtc, Camera camera, string? RuleEngineScript = null);

    Task StopAsync();
}
