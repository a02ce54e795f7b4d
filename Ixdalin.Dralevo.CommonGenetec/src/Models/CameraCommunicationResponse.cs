using System.Runtime.Serialization;

namespace Ixdalin.Dralevo.CommonGenetec.Models;

/// <summary>
/// Response that we receive from sending a message to a camera.
/// </summary>
[DataContract]
public record CameraCommunicationResponse([field: DataMember] string Message);
