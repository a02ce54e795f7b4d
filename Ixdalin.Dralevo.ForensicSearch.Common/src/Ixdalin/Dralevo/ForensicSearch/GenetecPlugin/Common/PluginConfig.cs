/*
 * Holds two Version values in an immutable record compared by value.
 */
using System;

namespace Ixdalin.Dralevo.ForensicSearch.GenetecPlugin.Common
{
    /// <summary>
    /// Both become init-only properties and deconstruct in this order.
    /// </summary>
    public record PluginConfig(Version Version, Version ServerClientCommunicationVersion);
}
