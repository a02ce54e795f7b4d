/*
 * Serializable request carrying only the name of the user asking for keys.
 */
using System.Runtime.Serialization;

namespace Ixdalin.Dralevo.ForensicSearch.GenetecPlugin.Common;

[DataContract]
public record GetKeysRequest([property: DataMember] string RequestingUser);
