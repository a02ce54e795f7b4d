namespace Ixdalin.Dralevo.ForensicSearch.Common.Models;

/// <summary>
/// The category of a detected object. Unknown must stay the default value: SelectedAttributes.HasAny
/// tests against it.
/// </summary>
public enum Category
{
    Unknown,
    Person,
    Vehicle,
}
