namespace Ixdalin.Dralevo.ForensicSearch.Common.Services;

/// <summary>Service to access information about the Azure logged user</summary>
public interface IUserService
{
    /// <summary>Username of the current Azure user</summary>
    string CurrentUsername { get; }

    /// <summary>
    /// Username of the current Azure user but formatted for use with actions based on <see cref="StorageKey.Access" />
    /// being <see cref="Access.Public" />
    /// </summary>
    string PublicUsername { get; }
}
