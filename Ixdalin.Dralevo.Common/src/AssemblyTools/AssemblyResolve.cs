using System.Reflection;
using Microsoft.Extensions.Logging;
using Microsoft.Extensions.Logging.Abstractions;

namespace Ixdalin.Dralevo.Common.AssemblyTools;

/// <summary>
/// Handler for <see cref="AppDomain.AssemblyResolve"/> in a plug-in: a host resolves assemblies
/// from its own folder, so the plug-in's dependencies next to this assembly are not found
/// without it.
/// </summary>
public static class AssemblyResolve
{
    /// <summary>
    /// Gets or sets the logger; it discards everything until set.
    /// </summary>
    public static ILogger Logger { get; set; } = NullLogger.Instance;

    /// <summary>
    /// Resolves an assembly the runtime could not find: an assembly of the same simple name that
    /// is already loaded (whatever its version), else the file of that name in the folder of
    /// this assembly. Returns null when neither exists, so the runtime reports the failure.
    /// </summary>
    public static Assembly? OnCurrentDomainAssemblyResolve(object? sender, ResolveEventArgs args)
    {
        var name = new AssemblyName(args.Name).Name;
        if (string.IsNullOrEmpty(name))
        {
            return null;
        }

        var loaded = AppDomain.CurrentDomain.GetAssemblies()
            .FirstOrDefault(a => string.Equals(a.GetName().Name, name, StringComparison.OrdinalIgnoreCase));
        if (loaded is not null)
        {
            Logger.LogDebug("Resolved {Requested} to the loaded {Assembly}", args.Name, loaded.FullName);
            return loaded;
        }

        var folder = Path.GetDirectoryName(typeof(AssemblyResolve).Assembly.Location);
        if (string.IsNullOrEmpty(folder))
        {
            return null;
        }

        var path = Path.Combine(folder, name + ".dll");
        if (!File.Exists(path))
        {
            Logger.LogDebug("Could not resolve {Requested}", args.Name);
            return null;
        }

        Logger.LogDebug("Resolved {Requested} from {Path}", args.Name, path);
        return Assembly.LoadFrom(path);
    }
}
