/*
 * Serializable delete result: a success flag plus optional, nullable content text.
 */
using System.Runtime.Serialization;

namespace Ixdalin.Dralevo.ForensicSearch.GenetecPlugin.Common
{
    [DataContract]
    public record DeleteResponse([property: DataMember] bool Success, [property: DataMember] string? Content);
}
