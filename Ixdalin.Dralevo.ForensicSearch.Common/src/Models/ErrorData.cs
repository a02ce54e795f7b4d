namespace Ixdalin.Dralevo.ForensicSearch.Common.Models;

/// <summary>
/// An error the server reports, with the cameras it concerns.
/// </summary>
/// <param name="AffectedCameras">The cameras the error concerns; empty when it concerns none in particular.</param>
/// <param name="ErrorType">The kind of error.</param>
public record ErrorData(IEnumerable<Camera> AffectedCameras, ErrorType ErrorType);
