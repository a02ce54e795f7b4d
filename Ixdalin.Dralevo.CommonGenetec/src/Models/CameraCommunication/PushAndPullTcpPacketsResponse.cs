using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Runtime.Serialization;

namespace Ixdalin.Dralevo.CommonGenetec.Models.CameraCommunication;

///<param name="TcpPacketQueuesPerConnection">The TCP packets that were received, sorted by their connection ID.</param>
///<param name="ClosedConnections">The IDs of the TCP connections that are now closed.</param>
[DataContract]
public record PushAndPullTcpPacketsResponse(
    [field: DataMember] Dictionary<int, Queue<byte[]>> TcpPacketQueuesPerConnection,
    [field: DataMember] ReadOnlyCollection<int> ClosedConnections);
