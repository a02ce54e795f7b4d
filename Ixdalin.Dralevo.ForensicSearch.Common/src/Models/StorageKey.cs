using System.Runtime.Serialization;

namespace Ixdalin.Dralevo.ForensicSearch.Common.Models;

/// <summary>
/// Key for reading/writing to file, possibly across sessions
/// </summary>
/// <param name="Name">Name (can be serial number maybe)</param>
/// <param name="Owner">Owner (can be our initials or software source)</param>
[DataContract]
public record StorageKey(
    [property: DataMember] string Name,
    [property: DataMember] string Owner);
