// Stand-in of the host SDK (Genetec.Sdk): what the host reads about a plug-in type before it loads it, and the
// attribute that names a plug-in's descriptor.
namespace Genetec.Sdk.Plugin;

public abstract class PluginDescriptor
{
    public abstract string Name { get; }

    public virtual string Description => string.Empty;

    /// <summary>The plug-in type's id; a role of this plug-in has it as its SubType.</summary>
    public abstract Guid PluginGuid { get; }

    /// <summary>The SpecificConfiguration of a role the host creates for this plug-in.</summary>
    public virtual string SpecificDefaultConfig => string.Empty;
}

[AttributeUsage(AttributeTargets.Class, Inherited = false)]
public sealed class PluginPropertyAttribute : Attribute
{
    public PluginPropertyAttribute(Type descriptorType)
    {
        this.DescriptorType = descriptorType;
    }

    /// <summary>The plug-in's <see cref="PluginDescriptor"/> type, with a public parameterless constructor.</summary>
    public Type DescriptorType { get; }
}
