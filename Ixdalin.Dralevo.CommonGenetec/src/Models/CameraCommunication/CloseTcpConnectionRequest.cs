using System.Runtime.Serialization;

namespace Ixdalin.Dralevo.CommonGenetec.Models.CameraCommunication;

///<param name="ConnectionId">The numerical ID of the connection.</param>
[DataContract]
public record CloseTcpConnectionRequest([field: DataMember] int ConnectionId);
