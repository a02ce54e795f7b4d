using System.Net.Http;

namespace Ixdalin.Dralevo.ForensicSearch.Common.Services;

/// <summary>REST connection</summary>
public interface IRestConnection
{
    /// <summary>Attempts a REST request to validate given connection string to retrieve any valid response</summary>
    /// <param name="connectionString">String information to use to connect through REST</param>
    /// <returns>Response from the validation request</returns>
    Task<HttpResponseMessage> ValidateConnectionAsync(string connectionString);
}
