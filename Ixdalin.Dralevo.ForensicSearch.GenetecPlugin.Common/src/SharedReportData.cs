/*
 * Holds one shared constant naming the report's data field.
 */
namespace Ixdalin.Dralevo.ForensicSearch.GenetecPlugin.Common;

public static class SharedReportData
{
    public const string DataFieldName = "data";
}
