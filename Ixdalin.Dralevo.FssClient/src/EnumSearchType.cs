/*
 * Lists the two kinds of search: Config and IVA.
 */
namespace Ixdalin.Dralevo.FssClient;

public enum EnumSearchType
{
    Config,
    IVA,
}
