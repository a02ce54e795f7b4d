// Stand-in of the host SDK (Genetec.Sdk): entities as an engine sees them. Each entity object reads the host's data
// (from the data file, see ArchiveData) and writes changes back through the engine it came from.
namespace Genetec.Sdk.Entities;

public abstract class Entity
{
    private protected Entity(Engine engine, Guid guid, string name)
    {
        this.Engine = engine;
        this.Guid = guid;
        this.Name = name;
    }

    public Guid Guid { get; }

    public string Name { get; }

    private protected Engine Engine { get; }
}
