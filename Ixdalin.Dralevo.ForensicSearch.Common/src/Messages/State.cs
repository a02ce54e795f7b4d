namespace Ixdalin.Dralevo.ForensicSearch.Common.Messages;

/// <summary>
/// What happened to a login, as carried by <see cref="LoginChangedMessage"/>.
/// </summary>
public enum State
{
    Login,
    Logout,
    Change,
}
