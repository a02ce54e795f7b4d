/*
 * Serializable reply record with no members, so it carries no payload.
 */
using System.Runtime.Serialization;

namespace Ixdalin.Dralevo.CommonGenetec.Models.CameraCommunication;

[DataContract]
public record CloseTcpConnectionResponse();
