using System.Collections.Generic;
using System.Runtime.Serialization;

namespace Ixdalin.Dralevo.CommonGenetec.Models.CameraCommunication;

///<param name="TcpPacketQueuesPerConnection">The TCP packets that should be forwarded, sorted by their connection ID.</param>
[DataContract]
public record PushAndPullTcpPacketsRequest(
    [field: DataMember] Dictionary<int, Queue<byte[]>> TcpPacketQueuesPerConnection);
