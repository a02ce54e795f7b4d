/*
 * Bundles one configuration result: a time span, raw config bytes, a rule engine script and
 * detector mappings, with equality computed from their contents.
 */
using System;
using System.Collections.ObjectModel;

namespace Ixdalin.Dralevo.FssClient;

public record ConfigResult(
                            DateTime StartTime,
                            DateTime EndTime,
                            byte[] ViprocConfig,
                            RuleEngineScriptObj RuleEngineScript,
                            Collection<CameraTrainerDetectorMapping> SodMapping)
{
    /// <summary>
    /// Two results count as equal when their hash codes match; null gives false.
    /// </summary>
    public virtual bool Equals(ConfigResult other)
            => GetHashCode() == other?.GetHashCode();

    public override int GetHashCode()
    {
        var hash = new HashCode();
        hash.Add(StartTime);
        hash.Add(EndTime);
        // Each byte is hashed, so two arrays with equal contents match even when they are
        // different array objects.
        if (ViprocConfig != null)
        {
            foreach (var configByte in ViprocConfig)
            {
                hash.Add(configByte);
            }
        }

        hash.Add(RuleEngineScript);
        // Each mapping adds its own content-based hash from CameraTrainerDetectorMapping, in
        // collection order.
        if (SodMapping != null)
        {
            foreach (var mapping in SodMapping)
            {
                hash.Add(mapping);
            }
        }

        return hash.ToHashCode();
    }
}
