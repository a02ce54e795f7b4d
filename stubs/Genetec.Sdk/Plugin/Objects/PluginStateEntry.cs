// Stand-in of the host SDK (Genetec.Sdk): a state a plug-in reports to the host (Plugin.ModifyPluginState).
namespace Genetec.Sdk.Plugin.Objects;

public sealed class PluginStateEntry
{
    public PluginStateEntry(string name, string message)
    {
        this.Name = name;
        this.Message = message;
    }

    public string Name { get; }

    public string Message { get; set; }

    public bool IsError { get; set; }
}
