/*
 * Defines the request and response records exchanged to save and load a stored value by
 * StorageKey. Each positional property is marked DataMember on its property target, so
 * DataContractSerializer includes it; the class-level DataContract alone would serialize nothing.
 */
using System;
using System.Runtime.Serialization;
using Ixdalin.Dralevo.ForensicSearch.Common.Models;

namespace Ixdalin.Dralevo.ForensicSearch.GenetecPlugin.Common;

/// <summary>
/// Version travels with the saved value and comes back in LoadResponse.
/// </summary>
[DataContract]
public record SaveRequest([property: DataMember]StorageKey Key,
                          [property: DataMember]
                          string RequestingUser,
                          [property: DataMember]Access Access,
                          [property: DataMember]
                          string Value,
                          [property: DataMember]Version Version);

[DataContract]
public record SaveResponse([property: DataMember] bool Success, [property: DataMember] string Content);

[DataContract]
public record LoadRequest([property: DataMember] StorageKey Key, [property: DataMember] string RequestingUser);

[DataContract]
public record LoadResponse([property: DataMember] bool Success,
                           [property: DataMember] string Content,
                           [property: DataMember] Version Version);
