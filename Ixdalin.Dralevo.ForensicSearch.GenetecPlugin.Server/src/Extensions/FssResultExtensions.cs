using Britetec.VidosLite;
using Ixdalin.Dralevo.ForensicSearch.Common.Models;
using Ixdalin.Dralevo.FssClient;
using BoundingBox = Ixdalin.Dralevo.ForensicSearch.Common.Models.BoundingBox;

namespace Ixdalin.Dralevo.ForensicSearch.GenetecPlugin.Server.Extensions;

/// <summary>
/// Turns the forensic search server's results into the models the client gets.
/// </summary>
internal static class FssResultExtensions
{
    /// <summary>The camera's configuration found by a config search.</summary>
    public static CameraConfig ToCameraConfig(this ConfigResult result, Camera camera) =>
        new(camera, result.RuleEngineScript?.V1 ?? string.Empty, result.ViprocConfig ?? [], null);

    /// <summary>
    /// The event of an IVA result: its rule is the task with the result's rule id in
    /// <paramref name="ruleIdMapping"/> (of the searched rule script), its object the first
    /// detected one.
    /// </summary>
    public static IvaEvent ToIvaEvent(this IvaResult result, Camera camera, Dictionary<int, VcaScript.TaskInfo> ruleIdMapping)
    {
        var rule = ruleIdMapping.TryGetValue((int)result.RuleId, out var task)
            ? new Rule(task.Name ?? string.Empty, task.TypeName ?? string.Empty)
            : new Rule(string.Empty, string.Empty);
        var detected = result.Objects?.FirstOrDefault();
        var box = detected?.BoundingBox;
        var detectedObject = new DetectedObject(
            detected?.ObjectId ?? 0,
            new BoundingBox((float)(box?.Left ?? 0), (float)(box?.Top ?? 0), (float)(box?.Width ?? 0), (float)(box?.Height ?? 0)),
            null,
            []);

        return new IvaEvent(camera, result.StartTime, result.EndTime, rule, detectedObject);
    }
}
