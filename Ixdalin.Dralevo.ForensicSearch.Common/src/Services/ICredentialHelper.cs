namespace Ixdalin.Dralevo.ForensicSearch.Common.Services;

/// <summary>Service to manage credentials</summary>
public interface ICredentialHelper
{
    /// <summary>Saves the given credentials under the specified target</summary>
    /// <param name="target">Unique target name by which the credentials should be stored</param>
    /// <param name="username">Username to be stored</param>
    /// <param name="password">Password to be stored</param>
    /// <returns>True if credentials were stored, otherwise false</returns>
    bool StoreCredentials(string target, string username, string password);

    /// <summary>Retrieves stored credentials for the specified target</summary>
    /// <param name="target">Unique target name by which the credentials are stored</param>
    /// <returns>
    /// Stored username and password, or empty strings if the credentials were not stored or failed to be retrieved
    /// </returns>
    (string Username, string Password) GetCredentials(string target);
}
