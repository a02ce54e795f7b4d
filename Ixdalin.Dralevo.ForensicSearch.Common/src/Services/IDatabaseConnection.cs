namespace Ixdalin.Dralevo.ForensicSearch.Common.Services;

/// <summary>Database connection providing information about stored observations</summary>
public interface IDatabaseConnection
{
    /// <summary>Connects to the database via its connection string</summary>
    /// <param name="connectionString">Connection string to use</param>
    void Connect(string connectionString);

    /// <summary>Removes entities past their retention period, freeing up space</summary>
    /// <param name="retentionPeriod">Duration to compare retention times to</param>
    void CleanUp(TimeSpan retentionPeriod);
}
