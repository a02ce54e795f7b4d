using System.Runtime.Serialization;

namespace Ixdalin.Dralevo.ForensicSearch.Common.Models;

/// <param name="Settings">Holds the information about the used queries for saving and restore them</param>
/// <param name="Description">A string for better clarification</param>
[DataContract]
public record SearchDetails(
    [property:DataMember] IntermediateQueryData Settings,
    [property:DataMember] string Description
);
