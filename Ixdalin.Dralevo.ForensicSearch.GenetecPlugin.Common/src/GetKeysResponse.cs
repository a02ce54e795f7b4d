/*
 * Serializable reply with a success flag and a sequence of storage keys, each paired with an
 * Access value in an unnamed tuple.
 */
using System.Runtime.Serialization;
using Ixdalin.Dralevo.ForensicSearch.Common.Models;

namespace Ixdalin.Dralevo.ForensicSearch.GenetecPlugin.Common;

[DataContract]
public record GetKeysResponse([property: DataMember] bool Success, [property: DataMember] System.Collections.Generic.IEnumerable<(StorageKey, Access)> Keys);
