namespace Ixdalin.Dralevo.ForensicSearch.Common.Models;

/// <summary>
/// A camera of the video-management system. Equality is by value, so a camera read back from JSON
/// finds its entry in a dictionary or list.
/// </summary>
/// <param name="Id">The camera's id.</param>
/// <param name="Name">The camera's name.</param>
/// <param name="Type">The camera's type.</param>
/// <param name="IsPtz">True for a PTZ camera, false for a fixed one, null when unknown.</param>
/// <param name="Manufacturer">The manufacturer, if known.</param>
/// <param name="Model">The model, if known.</param>
/// <param name="Firmware">The firmware version, if known.</param>
public record Camera(
    Guid Id,
    string Name,
    string Type,
    bool? IsPtz,
    string? Manufacturer,
    string? Model,
    string? Firmware);
