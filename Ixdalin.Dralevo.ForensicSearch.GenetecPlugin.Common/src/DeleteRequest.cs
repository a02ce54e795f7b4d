/*
 * Serializable record pairing a storage key with the requesting user for a delete.
 */
using System.Runtime.Serialization;
using Ixdalin.Dralevo.ForensicSearch.Common.Models;

namespace Ixdalin.Dralevo.ForensicSearch.GenetecPlugin.Common;

[DataContract]
public record DeleteRequest([property: DataMember] StorageKey Key, [property: DataMember] string RequestingUser);
