/*
 * Describes the server role to the Genetec SDK: its name from Constants.RoleName, a description
 * built from that name, the plugin GUID, and an empty default configuration. Its constructor
 * attaches the shared assembly resolver.
 */
using Ixdalin.Dralevo.Common.AssemblyTools;
using Ixdalin.Dralevo.ForensicSearch.GenetecPlugin.Common;
using Genetec.Sdk.Plugin;

namespace Ixdalin.Dralevo.ForensicSearch.GenetecPlugin.Server;

public class ServerPluginDescriptor : PluginDescriptor
{
    public ServerPluginDescriptor()
    {
        // Attached at construction so that dependent assemblies can be resolved as soon as the
        // descriptor is created, before ServerPlugin.OnPluginLoaded runs.
        AppDomain.CurrentDomain.AssemblyResolve += AssemblyResolve.OnCurrentDomainAssemblyResolve!;
    }

    public override string Description => "Report Generator for " + this.Name;

    public override string Name => Constants.RoleName;

    public override Guid PluginGuid => Constants.ServerPlugin;

    public override string SpecificDefaultConfig => string.Empty;
}
