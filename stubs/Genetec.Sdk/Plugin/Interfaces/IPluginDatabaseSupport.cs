// Stand-in of the host SDK (Genetec.Sdk): a plug-in with a database implements this; the host then hands its
// DatabaseManager the database.
namespace Genetec.Sdk.Plugin.Interfaces;

public interface IPluginDatabaseSupport
{
    DatabaseManager DatabaseManager { get; }
}
