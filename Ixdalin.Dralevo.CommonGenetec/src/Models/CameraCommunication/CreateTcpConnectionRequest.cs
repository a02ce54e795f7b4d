using System.Net;
using System.Runtime.Serialization;

namespace Ixdalin.Dralevo.CommonGenetec.Models.CameraCommunication;

///<param name="Ip">The IPv4 address that we should open the TCP connection to.</param>
///<param name="Port">The port on which the TCP connection should be opened.</param>
[DataContract]
public record CreateTcpConnectionRequest([field: DataMember] IPAddress Ip, [field: DataMember] int Port);
