using System;
using System.Runtime.Serialization;

namespace Ixdalin.Dralevo.CommonGenetec.Models.CameraCommunication;

///<param name="ConnectionId">The numerical ID of the new connection; NULL when unsuccessful.</param>
///<param name="Error">The exception that occurred if the connection was unsuccessful; NULL when successful.</param>
[DataContract]
public record CreateTcpConnectionResponse([field: DataMember] int? ConnectionId, [field: DataMember] Exception? Error);
