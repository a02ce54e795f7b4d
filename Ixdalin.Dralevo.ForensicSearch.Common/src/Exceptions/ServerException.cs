using Ixdalin.Dralevo.ForensicSearch.Common.Models;

namespace Ixdalin.Dralevo.ForensicSearch.Common.Exceptions;

/// <summary>
/// Thrown when the server answers a query with errors.
/// </summary>
public class ServerException : Exception
{
    /// <summary>
    /// Initializes a new instance of the <see cref="ServerException"/> class.
    /// </summary>
    /// <param name="errorData">The errors the server reported.</param>
    public ServerException(IEnumerable<ErrorData>? errorData)
        : base("The server reported an error: " + string.Join(", ", errorData?.Select(e => e.ErrorType) ?? []))
    {
        ErrorData = errorData;
    }

    /// <summary>
    /// Gets the errors the server reported, each with the cameras it concerns.
    /// </summary>
    public IEnumerable<ErrorData>? ErrorData { get; }
}
