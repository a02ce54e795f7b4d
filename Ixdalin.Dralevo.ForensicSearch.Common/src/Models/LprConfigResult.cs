/*
 * Serializable record carrying a single LPR config error code.
 */
using System.Runtime.Serialization;

namespace Ixdalin.Dralevo.ForensicSearch.Common.Models
{
    [DataContract]
    public record LprConfigResult([property: DataMember] LprConfigErrorCode ErrorCode);
}
