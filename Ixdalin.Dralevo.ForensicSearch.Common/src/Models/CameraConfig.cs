namespace Ixdalin.Dralevo.ForensicSearch.Common.Models;

/// <summary>
/// The VCA configuration of one camera: the rule engine script, the Vipro configuration and the
/// thumbnail the rules were drawn on.
/// </summary>
/// <param name="Camera">The camera the configuration belongs to.</param>
/// <param name="RuleEngineScript">The rule engine script; empty when no rule is set.</param>
/// <param name="ViprocConfig">The Vipro configuration bytes; all zero or empty when none is set.</param>
/// <param name="Thumbnail">The thumbnail image, or null when none was loaded.</param>
public record CameraConfig(Camera Camera, string RuleEngineScript, byte[] ViprocConfig, byte[]? Thumbnail);
