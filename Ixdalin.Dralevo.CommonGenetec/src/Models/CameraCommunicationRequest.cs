using System;
using System.Runtime.Serialization;

namespace Ixdalin.Dralevo.CommonGenetec.Models;

/// <summary>
/// Message that can be sent to the camera.
/// </summary>
/// <param name="CameraGuid">Guid of the camera that you want to send the message to.</param>
/// <param name="Message">The message to send to the camera.</param>
/// <param name="Username">Username of the camera. Will be used as fallback in case of a 401 unauthorized response.</param>
/// <param name="Password">Password of the camera. Will be used as fallback in case of a 401 unauthorized response.</param>
[DataContract]
public record CameraCommunicationRequest(
    [field: DataMember] Guid CameraGuid,
    [field: DataMember] string Message,
    [field: DataMember] string Username,
    [field: DataMember] string Password);
