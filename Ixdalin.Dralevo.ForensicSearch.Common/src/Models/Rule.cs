namespace Ixdalin.Dralevo.ForensicSearch.Common.Models;

/// <summary>
/// The VCA rule that an event triggered.
/// </summary>
/// <param name="Name">The rule's name.</param>
/// <param name="Type">The rule's type.</param>
public record Rule(string Name, string Type);
