/*
 * Serializable record of five LPR settings: username, password, REST port and two effective
 * addresses, each a data member.
 */
using System.Runtime.Serialization;

namespace Ixdalin.Dralevo.ForensicSearch.Common.Models
{
    [DataContract]
    public record LprConfigData([property: DataMember] string LprUsername, [property: DataMember] string LprPassword, [property: DataMember] string LprRestPort, [property: DataMember] string LprEffectiveV1Address, [property: DataMember] string LprEffectiveV2Address);
}
