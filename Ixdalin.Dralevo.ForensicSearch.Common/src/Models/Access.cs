namespace Ixdalin.Dralevo.ForensicSearch.Common.Models;

/// <summary>
/// Who may see a stored entity: only its owner, or every user.
/// </summary>
public enum Access
{
    Private,
    Public,
}
